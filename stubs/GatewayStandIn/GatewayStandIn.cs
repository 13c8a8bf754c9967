// Stand-in for the gateway service that shares one WavePort modem between processes, a service
// that can't be had here. It listens on 127.0.0.1:1983, where WavePort's CService connects once
// SetUsingWindowsService(true) is called, and speaks CService's protocol: each request is a
// BinaryWriter message (code byte, then its fields); the gateway answers 01 02 03 04 alone, then,
// once CService has read that, the reply in one write. Each reply comes from making the same call
// on a WavePort the gateway opens over TCP on the modem stand-in: the serial Init (A0) and Open (A1)
// requests open it with Init/Open(null, host, port) and keep the serial settings they carry. The
// alarms that WavePort raises are kept and pushed to the client, one record per request
// (PushAlarm, or the line "alarm" on standard input).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Renvetra.StandIn
{
    public class GatewayStandIn : IDisposable
    {
        public const int ServicePort = 1983;
        public readonly WavePort Port = new WavePort();
        public readonly string ModemHost;
        public readonly int ModemPort;
        /// <summary>The serial settings the last Init (A0) or Open (A1) request carried.</summary>
        public int Baud, DcbMask;
        public short DataBits, StopBits, Parity;
        /// <summary>Alarms the gateway's WavePort raised and no record has carried yet.</summary>
        public readonly Queue<RenvetraEvent> Alarms = new Queue<RenvetraEvent>();
        /// <summary>How an alarm record writes its time (the gateway's own culture's form).</summary>
        public string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        TcpListener listener;
        NetworkStream client;
        TcpClient clientTcp;
        readonly object sync = new object();

        public GatewayStandIn(string modemHost, int modemPort)
        {
            ModemHost = modemHost;
            ModemPort = modemPort;
            Port.Alarm += (sender, e) => { lock (Alarms) Alarms.Enqueue((RenvetraEvent)e); };
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, ServicePort);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = listener.AcceptTcpClient();
                        new Thread(() => Serve(c)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening, drops the client and closes the gateway's WavePort.</summary>
        public void Dispose()
        {
            listener?.Stop();
            lock (sync)
                if (client != null)
                    client.Close();
            Port.Close();
        }

        /// <summary>Sends the oldest kept alarm as a record `FF s s(h) s s s s s s`; false when none is kept
        /// or no client is connected. Each field holds the alarm value CService hands on from that place
        /// (CService.WaitForAlarm to WavePort.SendAlarm).</summary>
        public bool PushAlarm()
        {
            lock (sync)
            {
                RenvetraEvent e;
                lock (Alarms)
                {
                    if (client == null || Alarms.Count == 0)
                        return false;
                    e = Alarms.Dequeue();
                }
                var m = new MemoryStream();
                var w = new BinaryWriter(m);
                w.Write((byte)0xFF);
                w.Write(e.address ?? "");               // serial number
                w.Write(e.dayofweek);                   // payload count
                w.Write(e.sensorName ?? "");            // payload 0 value
                w.Write(e.sensorType ?? "");            // payload 0 name
                w.Write(e.status ?? "");                // address
                w.Write(e.time.ToString(TimeFormat, CultureInfo.InvariantCulture));
                w.Write(e.strValue ?? "");              // group
                client.Write(m.ToArray(), 0, (int)m.Length);
                return true;
            }
        }

        /// <summary>Resets the client's connection, as a gateway that goes away does; false when no
        /// client is connected.</summary>
        public bool Drop()
        {
            lock (sync)
            {
                if (client == null)
                    return false;
                clientTcp.LingerState = new LingerOption(true, 0);
                clientTcp.Close();
                return true;
            }
        }

        void Serve(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            lock (sync)
            {
                client = s;
                clientTcp = c;
            }
            byte[] buf = new byte[4096];
            try
            {
                for (bool more = true; more; )
                {
                    int n = s.Read(buf, 0, buf.Length);
                    if (n <= 0)
                        break;
                    Thread.Sleep(20);
                    while (s.DataAvailable)
                        n += s.Read(buf, n, buf.Length - n);
                    lock (sync)
                    {
                        s.Write(new byte[] { 0x01, 0x02, 0x03, 0x04 }, 0, 4);
                        DateTime acked = DateTime.Now;
                        var reply = new MemoryStream();
                        try
                        {
                            more = Answer(new BinaryReader(new MemoryStream(buf, 0, n)), new BinaryWriter(reply));
                        }
                        catch (Exception e)
                        {
                            reply = new MemoryStream();     // read as false, or as no answer and this error
                            var w = new BinaryWriter(reply);
                            w.Write(buf[0]);
                            w.Write(false);
                            w.Write(e.Message);
                        }
                        if (reply.Length == 0)
                            continue;
                        // CService polls every 200 ms for the acknowledgement and must find it alone.
                        int wait = 500 - (int)(DateTime.Now - acked).TotalMilliseconds;
                        if (wait > 0)
                            Thread.Sleep(wait);
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                lock (sync)
                    if (client == s)
                        client = null;
                c.Close();
            }
        }

        static void Reply(BinaryWriter w, byte code, string answer, string error)
        {
            w.Write(code);
            w.Write(answer ?? "");
            w.Write(error ?? "");
        }

        static void Reply(BinaryWriter w, byte code, bool ok, string value)
        {
            w.Write(code);
            w.Write(ok);
            if (ok)
                w.Write(value ?? "");
        }

        static void Reply(BinaryWriter w, byte code, bool ok, short value)
        {
            w.Write(code);
            w.Write(ok);
            if (ok)
                w.Write(value);
        }

        static void Reply(BinaryWriter w, byte code, bool ok, bool value)
        {
            w.Write(code);
            w.Write(ok);
            if (ok)
                w.Write(value);
        }

        static void Reply(BinaryWriter w, byte code, bool ok)
        {
            w.Write(code);
            w.Write(ok);
        }

        /// <summary>Makes the call the request names on Port and writes its reply (nothing for the
        /// acknowledgement-only A2 and A4); false after Close (A2).</summary>
        bool Answer(BinaryReader r, BinaryWriter w)
        {
            byte code = r.ReadByte();
            string a, b, c, error;
            short h;
            int i;
            bool f;
            switch (code)
            {
                case 0xA0:
                case 0xA1:
                    Baud = r.ReadInt32();
                    DataBits = r.ReadInt16();
                    StopBits = r.ReadInt16();
                    Parity = r.ReadInt16();
                    DcbMask = r.ReadInt32();
                    Reply(w, code, code == 0xA0 ? Port.Init(null, ModemHost, ModemPort) : Port.Open(null, ModemHost, ModemPort));
                    break;
                case 0xA2:
                    Port.Close();
                    return false;
                case 0xA3:
                    w.Write(code);
                    w.Write(Port.GetCommPortNumber());
                    break;
                case 0xA4:
                    Port.SetCommPortNumber(r.ReadInt16());
                    break;
                case 0xA5:
                case 0xA8:
                    a = r.ReadString(); b = r.ReadString(); c = r.ReadString(); i = r.ReadInt32(); error = r.ReadString();
                    Reply(w, code, code == 0xA5 ? Port.RadioExchange(a, b, c, i, ref error) : Port.RadioPacket(a, b, c, i, ref error), error);
                    break;
                case 0xA6:
                    a = r.ReadString(); b = r.ReadString(); c = r.ReadString();
                    long timeout = r.ReadInt64();
                    bool echo = r.ReadBoolean(), result = r.ReadBoolean();
                    error = r.ReadString();
                    Reply(w, code, Port.RadioExchangeEcho(a, b, c, (int)timeout, echo, result, ref error), error);
                    break;
                case 0xA7:
                    a = r.ReadString(); b = r.ReadString(); c = r.ReadString(); error = r.ReadString();
                    Reply(w, code, Port.RadioMessage(a, b, c, ref error), error);
                    break;
                case 0xA9:
                    a = r.ReadString(); error = r.ReadString();
                    Reply(w, code, Port.RadioExchangePolling(a, ref error), error);
                    break;
                case 0xAA:
                    a = r.ReadString(); b = r.ReadString(); c = r.ReadString(); error = r.ReadString();
                    Reply(w, code, Port.ResetAlarm(a, b, c, ref error), error);
                    break;
                case 0xAB: a = r.ReadString(); Reply(w, code, Port.GetPollingTable(ref a), a); break;
                case 0xAC: h = r.ReadInt16(); Reply(w, code, Port.GetPollingTime(ref h), h); break;
                case 0xAD: Reply(w, code, Port.SetPollingTable(r.ReadString())); break;
                case 0xAE: Reply(w, code, Port.SetPollingTime(r.ReadInt16())); break;
                case 0xAF: a = r.ReadString(); Reply(w, code, Port.GetFirmware(ref a), a); break;
                case 0xB0: a = r.ReadString(); Reply(w, code, Port.GetRadioAddress(ref a), a); break;
                case 0xB1:
                    i = r.ReadInt32();
                    f = Port.GetWakeUp(ref i);
                    w.Write(code);
                    w.Write(f);
                    if (f)
                        w.Write(i);
                    break;
                case 0xB2: h = r.ReadInt16(); Reply(w, code, Port.SetWakeUp(h), h); break;
                case 0xB3: h = r.ReadInt16(); Reply(w, code, Port.GetWakeUpLength(ref h), h); break;
                case 0xB4: Reply(w, code, Port.SetWakeUpLength(r.ReadInt16())); break;
                case 0xB5: f = r.ReadBoolean(); Reply(w, code, Port.GetWakeUpLong(ref f), f); break;
                case 0xB6: Reply(w, code, Port.SetWakeUpLong(r.ReadBoolean())); break;
                case 0xB7: f = r.ReadBoolean(); Reply(w, code, Port.GetSwitchMode(ref f), f); break;
                case 0xB8: Reply(w, code, Port.SetSwitchMode(r.ReadBoolean())); break;
                case 0xB9: h = r.ReadInt16(); Reply(w, code, Port.GetExchangeStatus(ref h), h); break;
                case 0xBA: Reply(w, code, Port.SetExchangeStatus(r.ReadInt16())); break;
                case 0xBB: h = r.ReadInt16(); Reply(w, code, Port.GetTimeoutRS232(ref h), h); break;
                case 0xBC: Reply(w, code, Port.SetTimeOutRS232(r.ReadInt16())); break;
                case 0xBD: h = r.ReadInt16(); Reply(w, code, Port.GetGroupNumber(ref h), h); break;
                case 0xBE: Reply(w, code, Port.SetGroupNumber(r.ReadInt16())); break;
                case 0xBF: f = false; Reply(w, code, Port.GetRadioAck(ref f), f); break;
                case 0xC0: Reply(w, code, Port.SetRadioAck(r.ReadBoolean())); break;
                case 0xC1: h = r.ReadInt16(); a = r.ReadString(); Reply(w, code, Port.ReadRadioParam(h, ref a), a); break;
                case 0xC2: h = r.ReadInt16(); a = r.ReadString(); Reply(w, code, Port.WriteRadioParam(h, ref a), a); break;
                case 0xC4: Reply(w, code, Port.ResetWavePort(r.ReadInt32())); break;
                case 0xC7: h = r.ReadInt16(); short value = 0; Reply(w, code, Port.GetParam(h, ref value), value); break;
                case 0xC8: h = r.ReadInt16(); Reply(w, code, Port.SetParam(h, r.ReadInt16())); break;
                case 0xC9:
                    {
                        short eq, rssi, wakeup, host;
                        f = Port.GetRemoteType(r.ReadString(), out eq, out rssi, out wakeup, out host, out error);
                        w.Write(code);
                        w.Write(f);
                        if (!f)
                            w.Write(error ?? "");
                        else
                            foreach (short v in new[] { eq, rssi, wakeup, host })
                                w.Write(v);
                    }
                    break;
                case 0xCA:
                    f = Port.GetRemoteFirmwareVersion(r.ReadString(), out a, out b, out error);
                    w.Write(code);
                    w.Write(f);
                    if (!f)
                        w.Write(error ?? "");
                    else
                    {
                        w.Write(a ?? "");
                        w.Write(b ?? "");
                    }
                    break;
            }
            return true;
        }

        /// <summary>`mono GatewayStandIn.exe HOST PORT`: the modem stand-in's address; the line "alarm"
        /// on standard input pushes the oldest kept alarm.</summary>
        public static void Main(string[] args)
        {
            var gateway = new GatewayStandIn(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 5000);
            gateway.Start();
            Console.WriteLine("Gateway stand-in on 127.0.0.1:" + ServicePort + " for the modem at " + gateway.ModemHost + ":" + gateway.ModemPort);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "alarm")
                    Console.WriteLine(gateway.PushAlarm() ? "alarm pushed" : "no alarm kept, or no client");
                else if (line.Trim().Length > 0)
                    Console.WriteLine("unknown: " + line);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
