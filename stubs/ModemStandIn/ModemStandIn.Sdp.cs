// Part of the modem stand-in (see ModemStandIn.cs): the SDP network the modem manages. It keeps
// the devices in reach (class of device, route, link quality, paired or not) and the settings each
// node got from an SDP initialisation, and answers the SDP requests: local `78 01 sub TID(2) ...`
// with `79 00`, remote `80 addr6 73 00 01 sub TID(2) ...` with `81 00`. The results follow as the
// unsolicited frames the WavePort reader turns into events: local `79 00 04 code TID(2) ...`,
// remote `82 addr6 F3 00 04 code TID(2) ...` (same layout after the address), codes 03 init,
// 05 search, 0B change, 06 pairing, 08 unpairing, 01 error; `31 00 01` when the remote node is
// not in the network (no radio answer). A search lists every other device in the network (a remote
// node must have been initialised first, else error); a change with new=01 pairs the terminal on
// the route and link quality given, new=00 unpairs it (refused, reason 02, if it isn't paired).
// An accepted change is followed by its pairing (06) or unpairing (08) announce: `79 00 04 code ...`
// for a local change, the routing frame `3A 00 04 code ...` (same layout) for a remote node's.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Renvetra.StandIn
{
    /// <summary>One SDP device in reach of the modem.</summary>
    public class SdpDevice
    {
        public byte[] ClassOfDevice = new byte[9];
        /// <summary>The hops between the modem and the device, nearest first.</summary>
        public List<string> Route = new List<string>();
        public byte Rssi, Bi;
        public ushort Count;
        public bool Paired;
    }

    public partial class ModemStandIn
    {
        /// <summary>SDP devices in reach, by address.</summary>
        public readonly Dictionary<string, SdpDevice> SdpNetwork = new Dictionary<string, SdpDevice>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>The 21-byte SDP initialisation body each node got, by address (the modem's own under Address).</summary>
        public readonly Dictionary<string, byte[]> SdpSettings = new Dictionary<string, byte[]>(System.StringComparer.OrdinalIgnoreCase);

        partial void OnOtherRequest(Stream s, byte cmd, byte[] data)
        {
            if (cmd == 0x78)
            {
                Write(s, 0x79, data[1] == 0x02 ? SdpInitAnswer(data) : OK);
                Sdp(null, data);
            }
            else if (cmd == 0x80)
            {
                string node = RemoteModule.Hex(Slice(data, 0, 6));
                Write(s, 0x81, OK);
                if (!SdpNetwork.ContainsKey(node))
                    Write(s, 0x31, new byte[] { 0x00, 0x01 });
                else
                {
                    byte[] request = Slice(data, 8, data.Length - 8);
                    if (request[1] == 0x02)
                        SdpEvent(node, Slice(SdpInitAnswer(request), 1, 6));
                    Sdp(node, request);
                }
            }
        }

        /// <summary>`00 04 03 TID 02 01`: initialisation accepted (02), response (01).</summary>
        byte[] SdpInitAnswer(byte[] request)
        {
            return new byte[] { 0x00, 0x04, 0x03, request[2], request[3], 0x02, 0x01 };
        }

        /// <summary>Carries out `01 sub TID(2) LEN body` for the modem (node null) or a remote node.</summary>
        void Sdp(string node, byte[] request)
        {
            byte[] tid = Slice(request, 2, 2);
            byte[] body = Slice(request, 5, request.Length - 5);
            switch (request[1])
            {
                case 0x02:
                    SdpSettings[node ?? Address] = body;
                    break;
                case 0x04:
                    if (node != null && !SdpSettings.ContainsKey(node))
                    {
                        SdpEvent(node, Concat(new byte[] { 0x04, 0x01 }, tid));
                        break;
                    }
                    var found = SdpNetwork.Where(d => d.Key != node).ToList();
                    if (found.Count == 0)
                        SdpEvent(node, Concat(new byte[] { 0x04, 0x05 }, tid, new byte[] { 0x00, 0x01 }));
                    foreach (var d in found)
                        SdpEvent(node, Concat(new byte[] { 0x04, 0x05 }, tid, new byte[] { (byte)found.Count, 0x00 },
                            RemoteModule.Bytes(d.Key), d.Value.ClassOfDevice, Qos(d.Value), Route(d.Value.Route)));
                    break;
                case 0x0A:
                    SdpChange(node, tid, body);
                    break;
            }
        }

        /// <summary>`[new][terminal6][n][n x addr6][rssi][bi][count 2]`: pairs (new 01) or unpairs (00) the terminal.</summary>
        void SdpChange(string node, byte[] tid, byte[] body)
        {
            string terminal = RemoteModule.Hex(Slice(body, 1, 6));
            SdpDevice device;
            SdpNetwork.TryGetValue(terminal, out device);
            bool isNew = body[0] == 0x01;
            byte reason = isNew || (device != null && device.Paired) ? (byte)0x00 : (byte)0x02;   // 02: no pairing
            SdpEvent(node, Concat(new byte[] { 0x04, 0x0B }, tid, new byte[] { 0x00, 0x00, body[0], reason == 0 ? (byte)0x00 : (byte)0x01, reason }));
            if (reason != 0)
                return;
            if (isNew)
            {
                if (device == null)
                    SdpNetwork[terminal] = device = new SdpDevice();
                int hops = body[7];
                device.Route = Enumerable.Range(0, hops).Select(i => RemoteModule.Hex(Slice(body, 8 + 6 * i, 6))).ToList();
                device.Rssi = body[8 + 6 * hops];
                device.Bi = body[9 + 6 * hops];
                device.Count = (ushort)(body[10 + 6 * hops] << 8 | body[11 + 6 * hops]);
            }
            device.Paired = isNew;
            byte announce = node == null ? (byte)0x79 : (byte)0x3A;
            byte[] parent = RemoteModule.Bytes(device.Route.Count > 0 ? device.Route.Last() : Address);
            if (isNew)
                Send(announce, Concat(OK, new byte[] { 0x04, 0x06 }, tid, new byte[] { 0x00 }, RemoteModule.Bytes(terminal), parent,
                    device.ClassOfDevice, Qos(device), Route(device.Route)));
            else
                Send(announce, Concat(OK, new byte[] { 0x04, 0x08 }, tid, new byte[] { 0x00 }, RemoteModule.Bytes(terminal), parent,
                    new byte[] { 0x00 }, Route(device.Route)));
        }

        static byte[] Qos(SdpDevice d)
        {
            return new byte[] { d.Rssi, d.Bi, (byte)(d.Count >> 8), (byte)d.Count };
        }

        static byte[] Route(List<string> route)
        {
            return Concat(new[] { new byte[] { (byte)route.Count } }.Concat(route.Select(RemoteModule.Bytes)).ToArray());
        }

        /// <summary>An SDP result: local `79 00 payload`, or `82 node F3 00 payload` from a remote node.</summary>
        void SdpEvent(string node, byte[] payload)
        {
            if (node == null)
                Send(0x79, Concat(OK, payload));
            else
                Send(0x82, Concat(RemoteModule.Bytes(node), new byte[] { 0xF3, 0x00 }, payload));
        }
    }
}
