// Part of the modem stand-in (see ModemStandIn.cs): a WaveCell GSM relay (family 24 by default; 0E
// and 32 addresses work the same). It keeps four EEPROM banks and a network table of the modules it
// relays, and answers the SEND_MESSAGE (0x22) frames WaveCell sends: EEPROM read (61 00 FF 80) and
// write (61 00 FF 81) with a result only, add/remove modules (60 LL 11 09 01 01/02) with an echo
// only, RSSI survey (61 LL FF 82) and alarm relay route (61 LL FF 85) with an echo and a result
// taken from the modules in its table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveCellModule : RemoteModule
    {
        /// <summary>A module of the network table; Rssi and Status are what it answers a survey or a relay route with.</summary>
        public class Node
        {
            public string Id, Address, Path = "", Route;
            public byte Rssi, Status;
        }

        /// <summary>Banks 1 to 4 (index 0 to 3), 2-byte addresses.</summary>
        public readonly byte[][] Eeprom = { new byte[0x10000], new byte[0x10000], new byte[0x10000], new byte[0x10000] };
        public readonly List<Node> Table = new List<Node>();
        /// <summary>Messages still to go unanswered, as when the relay is out of reach.</summary>
        public int Missed;
        /// <summary>Modules a survey or relay route frame can carry.</summary>
        const int MaxModules = 16;

        public WaveCellModule() : this("012400000001") { }
        public WaveCellModule(string address) : base(address) { }

        public Node Find(string address)
        {
            return Table.FirstOrDefault(n => n.Address == address);
        }

        public override List<byte[]> Message(byte[] frame)
        {
            if (Missed > 0)
            {
                Missed--;
                return null;
            }
            byte[] echo = (byte[])frame.Clone();
            echo[0] += 0x80;
            if (frame[0] == 0x60 && frame[2] == 0x11 && frame[3] == 0x09 && frame[4] == 0x01)
            {
                if (frame[5] == 0x01)
                    AddModules(frame);
                else
                    for (int i = 0; i < frame[6]; i++)
                        Table.RemoveAll(n => n.Address == Hex(ModemStandIn.Slice(frame, 7 + 6 * i, 6)));
                return One(echo);
            }
            if (frame[0] != 0x61 || frame[2] != 0xFF)
                return base.Message(frame);
            if (frame[3] == 0x82 || frame[3] == 0x85)
                return Survey(frame, echo);
            if (frame[3] != 0x80 && frame[3] != 0x81)
                return base.Message(frame);
            // EEPROM `80/81 bank start(2) count [data]`: the result repeats these 8 bytes (then the data read)
            byte[] header = ModemStandIn.Slice(frame, 0, 8), bank = Eeprom[frame[4] - 1];
            int start = frame[5] << 8 | frame[6], count = frame[7];
            if (frame[3] == 0x80)
                return One(ModemStandIn.Concat(header, ModemStandIn.Slice(bank, start, count)));
            Array.Copy(frame, 8, bank, start, count);
            // bank 3 holds the network table from 0001, its module count first: a zero count empties it
            if (frame[4] == 3 && start <= 1 && start + count > 1 && bank[1] == 0)
                Table.Clear();
            return One(header);
        }

        /// <summary>`01 NN` then per module id(2), control (routers in bits 6-7), address, routers.</summary>
        void AddModules(byte[] frame)
        {
            for (int i = 0, p = 7; i < frame[6]; i++)
            {
                int routers = frame[p + 2] >> 6;
                var node = new Node
                {
                    Id = Hex(ModemStandIn.Slice(frame, p, 2)),
                    Address = Hex(ModemStandIn.Slice(frame, p + 3, 6)),
                    Path = Hex(ModemStandIn.Slice(frame, p + 9, 6 * routers)),
                };
                Table.RemoveAll(n => n.Address == node.Address);
                Table.Add(node);
                p += 9 + 6 * routers;
            }
        }

        /// <summary>RSSI survey `82 01 01 RR MM path addresses` or relay route `85 01 01 RR MM 23 [FF]
        /// path addresses` (FF unless the relay's own family is 1E): echo, then the first 6 bytes and one
        /// byte per module, the RSSI or status of a module in the table (00 / FF for one it does not hold).</summary>
        List<byte[]> Survey(byte[] frame, byte[] echo)
        {
            int routers = frame[6], modules = frame[7];
            if (modules > MaxModules)
                return null;
            bool survey = frame[3] == 0x82;
            int p = survey ? 8 : EquipmentType == 0x1E ? 9 : 10;
            string path = Hex(ModemStandIn.Slice(frame, p, 6 * routers));
            p += 6 * routers;
            var values = new byte[modules];
            for (int i = 0; i < modules; i++)
            {
                Node node = Find(Hex(ModemStandIn.Slice(frame, p + 6 * i, 6)));
                if (node != null && !survey)
                    node.Route = path;
                values[i] = node == null ? (survey ? (byte)0x00 : (byte)0xFF) : survey ? node.Rssi : node.Status;
            }
            return new List<byte[]> { echo, ModemStandIn.Concat(ModemStandIn.Slice(frame, 0, 6), values) };
        }
    }
}
