// Part of the modem stand-in (see ModemStandIn.cs): a WaveFlowRTM water meter module (family 50/51),
// pulse profile (four ports) or encoder profile (two ports). It answers the RTM requests from its
// state: a parameter table by ID (the base's Parameters; FF = operating mode, 05 = profile,
// 01 = application status, 02 = leak status, ...; 04 = its Clock), indexes per port, daily
// indexes, datalogging records, TOU buckets, leak events and encoder data (the daily profile and the
// datalogging table are dated at midnight of its Clock). On request it sends an
// unsolicited bubble-up frame (0x91) and an alarm frame (0x40), each from the command byte on:
// `91 addr6 (14 bytes, zeros) header reading-answer` and `40 addr6 40 header status(3) clock(3) value(2)`.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveFlowRtmModule : RemoteModule
    {
        public class Leak
        {
            public byte Status;                 // bit 0 disappearance, bit 1 residual, bits 6-7 port
            public ushort Rate;
            public DateTime Date;
        }

        public readonly bool Encoder;
        public uint[] Indexes = new uint[4];
        /// <summary>Per port, the last five daily indexes, newest first.</summary>
        public uint[][] Daily = { new uint[5], new uint[5], new uint[5], new uint[5] };
        /// <summary>Per port, the datalogging records, newest first.</summary>
        public readonly List<uint>[] Datalog = { new List<uint>(), new List<uint>(), new List<uint>(), new List<uint>() };
        /// <summary>Per port, the current TOU reading and its six buckets.</summary>
        public uint[][] Buckets = { new uint[7], new uint[7], new uint[7], new uint[7] };
        /// <summary>The leak event table (five slots; null or missing: an empty slot).</summary>
        public readonly List<Leak> Leaks = new List<Leak>();
        public byte QoS = 0x40;
        public ushort LifeCounter = 1000;
        /// <summary>Encoder per port: unit and model (header), manufacturer, model code and internal
        /// data (null: no encoder read on that port).</summary>
        public ushort[] EncoderUnit = new ushort[2], EncoderModel = new ushort[2];
        public byte[] EncoderManufacturer = new byte[2], EncoderModelCode = new byte[2];
        public byte[][] EncoderData = new byte[2][];
        /// <summary>The 2-byte value of an alarm frame (life counter, leak flow or flags).</summary>
        public ushort AlarmValue;
        public int ValuesPerFragment = 40;

        public WaveFlowRtmModule() : this("015000000001") { }

        /// <summary>The parameters a module holds (ID, size), zero at start: common, pulse only, encoder only.</summary>
        static readonly byte[] Common = { 0x01, 1, 0x02, 1, 0x05, 1, 0x07, 1, 0x08, 1, 0x0A, 1, 0x0B, 1, 0x10, 1, 0x12, 1, 0x13, 1, 0x14, 2,
            0x21, 1, 0x22, 1, 0x23, 2, 0x24, 1, 0x28, 1, 0x29, 1, 0x2A, 2, 0x2B, 1, 0x50, 3, 0x51, 7, 0x57, 1, 0x58, 1, 0x59, 1,
            0x5A, 6, 0x5B, 6, 0x5C, 6, 0x5D, 6, 0x60, 7, 0x68, 3, 0x69, 1, 0x6A, 7, 0x6B, 1 };
        static readonly byte[] PulseOnly = { 0x15, 1, 0x16, 1, 0x17, 1, 0x18, 1, 0x19, 1, 0x1A, 1, 0x1B, 1, 0x1C, 1,
            0x30, 1, 0x31, 1, 0x32, 2, 0x33, 1, 0x38, 1, 0x39, 1, 0x3A, 2, 0x3B, 1, 0x48, 7, 0x49, 7, 0x4A, 7, 0x4B, 7 };
        static readonly byte[] EncoderOnly = { 0x1D, 2, 0x1E, 2, 0x1F, 2, 0x20, 2, 0x3E, 7, 0x3F, 7, 0x40, 1, 0x41, 1, 0x42, 1, 0x43, 2, 0x44, 1, 0x45, 1, 0x46, 1, 0x47, 2,
            0x4C, 7, 0x4D, 7, 0x4E, 7, 0x4F, 7 };

        public WaveFlowRtmModule(string address, bool encoder = false) : base(address)
        {
            Encoder = encoder;
            foreach (byte[] table in new[] { Common, encoder ? EncoderOnly : PulseOnly })
                for (int i = 0; i < table.Length; i += 2)
                    Parameters[table[i]] = new byte[table[i + 1]];
            Parameters[0xFF] = new byte[] { 0x00, (byte)(encoder ? 0x05 : 0x07) };  // ports 2/4, datalogging on
            Parameters[0x05][0] = (byte)(encoder ? 2 : 1);
        }

        public int Ports
        {
            get { return (Parameter(0xFF, 2)[1] & 0x03) + 1; }
        }

        /// <summary>Profile, operating mode, statuses, clock, QoS, life counter and eight profile bytes.</summary>
        public byte[] Header()
        {
            var h = new List<byte> { Parameter(0x05, 1)[0] };
            h.AddRange(Parameter(0xFF, 2));
            h.Add(Parameter(0x01, 1)[0]);
            h.Add(Parameter(0x02, 1)[0]);
            h.AddRange(DateBytes(Clock, true));
            h.Add(QoS);
            h.AddRange(Be(LifeCounter, 2));
            if (Encoder)
                for (int p = 0; p < 2; p++)
                    h.AddRange(ModemStandIn.Concat(Be(EncoderUnit[p], 2), new byte[] { (byte)(EncoderModel[p] / 100), (byte)(EncoderModel[p] % 100) }));
            else
            {
                for (byte id = 0x19; id <= 0x1C; id++)
                    h.Add(Parameter(id, 1)[0]);
                h.AddRange(new byte[] { Parameter(0x15, 1)[0], Parameter(0x16, 1)[0], 0, 0 });
            }
            return h.ToArray();
        }

        byte[] DataloggingParams()
        {
            return ModemStandIn.Concat(Parameter(0x07, 1), Parameter(0x08, 1), Parameter(0x10, 1), Parameter(0x12, 1), Parameter(0x13, 1), Parameter(0x14, 2));
        }

        byte[] Value(byte id)
        {
            byte[] value;
            if (id == 0x04)
                return DateBytes(Clock, true);
            return Parameters.TryGetValue(id, out value) ? value : new byte[0];
        }

        /// <summary>`98 opmode(2) nn (id len value)xnn`, len 0 for a parameter it doesn't hold.</summary>
        public byte[] ReadAnswer(IEnumerable<byte> ids)
        {
            var answer = new List<byte> { 0x98 };
            answer.AddRange(Parameter(0xFF, 2));
            answer.Add((byte)ids.Count());
            foreach (byte id in ids)
            {
                answer.Add(id);
                answer.Add((byte)Value(id).Length);
                answer.AddRange(Value(id));
            }
            return answer.ToArray();
        }

        /// <summary>`19 opmode(2) mask(2) nn (id len value)xnn` -> `99 opmode(2) nn (id status)xnn`; a
        /// parameter it doesn't hold, or of another length, is refused (status 01).</summary>
        byte[] Write(byte[] frame)
        {
            byte[] mode = Parameter(0xFF, 2);
            for (int i = 0; i < 2; i++)
                mode[i] = (byte)((mode[i] & ~frame[3 + i]) | (frame[1 + i] & frame[3 + i]));
            Parameters[0xFF] = mode;
            var answer = new List<byte> { 0x99, mode[0], mode[1], frame[5] };
            for (int i = 0, p = 6; i < frame[5]; i++, p += 2 + frame[p + 1])
            {
                byte[] value = ModemStandIn.Slice(frame, p + 2, frame[p + 1]);
                bool held = Value(frame[p]).Length == value.Length && value.Length > 0;
                if (held && frame[p] == 0x04)
                    Clock = ParseDate(value, 0, true);
                else if (held)
                    Parameters[frame[p]] = value;
                answer.Add(frame[p]);
                answer.Add((byte)(held ? 0x00 : 0x01));
            }
            return answer.ToArray();
        }

        /// <summary>`07 ports count(2) offset(2)`: records offset.. of the chosen ports, in fragments of
        /// at most ValuesPerFragment values: `87 header params clock N p0..p3 values`, then `87 k p0..p3 values`.</summary>
        List<byte[]> ReadDatalog(byte[] frame)
        {
            if ((Parameter(0xFF, 2)[1] & 0x0C) == 0)
                return One(new byte[] { 0x87, 0x00 });
            int count = frame[2] * 256 + frame[3], offset = frame[4] * 256 + frame[5];
            var values = new List<KeyValuePair<int, uint>>();
            for (int p = 0; p < Ports; p++)
                if ((frame[1] & (1 << p)) != 0)
                    values.AddRange(Datalog[p].Skip(offset).Take(count).Select(v => new KeyValuePair<int, uint>(p, v)));
            int n = Math.Max(1, (values.Count + ValuesPerFragment - 1) / ValuesPerFragment);
            var fragments = new List<byte[]>();
            for (int k = 0; k < n; k++)
            {
                var part = values.Skip(k * ValuesPerFragment).Take(ValuesPerFragment).ToList();
                var f = new List<byte> { 0x87 };
                if (k == 0)
                    f.AddRange(ModemStandIn.Concat(Header(), DataloggingParams(), DateBytes(Clock.Date, true), new byte[] { (byte)n }));
                else
                    f.Add((byte)k);
                for (int p = 0; p < 4; p++)
                    f.Add((byte)part.Count(v => v.Key == p));
                foreach (var v in part)
                    f.AddRange(Be(v.Value, 4));
                fragments.Add(f.ToArray());
            }
            return fragments;
        }

        public override List<byte[]> Exchange(byte[] frame)
        {
            var answer = new List<byte> { (byte)(frame[0] | 0x80) };
            switch (frame[0])
            {
                case 0x01:                              // index
                    answer.AddRange(Header());
                    for (int p = 0; p < (Encoder ? 2 : 4); p++)
                        answer.AddRange(Be(Indexes[p], 4));
                    break;
                case 0x02:                              // set index: mask, A..D
                    for (int p = 0; p < 4; p++)
                        if ((frame[1] & (1 << p)) != 0)
                            Indexes[p] = (uint)((frame[2 + 4 * p] << 24) | (frame[3 + 4 * p] << 16) | (frame[4 + 4 * p] << 8) | frame[5 + 4 * p]);
                    answer.Add(0x00);
                    break;
                case 0x03:                              // daily profile: current indexes, then 5 per port
                    answer.AddRange(ModemStandIn.Concat(Header(), DateBytes(Clock.Date, true), DataloggingParams()));
                    for (int p = 0; p < Ports; p++)
                        answer.AddRange(Be(Indexes[p], 4));
                    for (int p = 0; p < Ports; p++)
                        answer.AddRange(Daily[p].SelectMany(v => Be(v, 4)));
                    break;
                case 0x04:                              // leak event table, five slots
                    answer.AddRange(Header());
                    for (int i = 0; i < 5; i++)
                        answer.AddRange(i < Leaks.Count && Leaks[i] != null ? ModemStandIn.Concat(new[] { Leaks[i].Status }, Be(Leaks[i].Rate, 2), DateBytes(Leaks[i].Date, true)) : new byte[10]);
                    break;
                case 0x06:                              // TOU buckets: clock, TOU parameter, one totalizer per port
                    answer.AddRange(ModemStandIn.Concat(Header(), DateBytes(Clock, true), Parameter(0x60, 7)));
                    for (int p = 0; p < Ports; p++)
                        answer.AddRange(Buckets[p].SelectMany(v => Be(v, 4)));
                    break;
                case 0x07:
                    return ReadDatalog(frame);
                case 0x0A:                              // alarm route: its alarm configuration
                    Parameters[0x58] = new[] { frame[1] };
                    answer.Add(0x00);
                    break;
                case 0x0B:                              // encoder internal data (FF FF: none)
                    for (int p = 0; p < 2; p++)
                        answer.AddRange(EncoderData[p] == null ? new byte[] { 0xFF, 0xFF } : new[] { EncoderManufacturer[p], EncoderModelCode[p] });
                    answer.AddRange(EncoderData.Select(d => (byte)(d == null ? 0 : d.Length)));
                    answer.AddRange(EncoderData.SelectMany(d => d ?? new byte[0]));
                    break;
                case 0x0C:                              // encoder model: status 0 when read
                    for (int p = 0; p < 2; p++)
                        answer.AddRange(new[] { (byte)(EncoderData[p] == null ? 1 : 0), EncoderManufacturer[p], EncoderModelCode[p] });
                    break;
                case 0x18:                              // read parameters `18 nn (id len)xnn`
                    return One(ReadAnswer(Enumerable.Range(0, frame[1]).Select(i => frame[2 + 2 * i])));
                case 0x19:
                    return One(Write(frame));
                case 0xC0:                              // alarm reset: recorded, echoed
                    AlarmResets.Add(frame);
                    return One(frame);
                default:
                    return base.Exchange(frame);
            }
            return One(answer.ToArray());
        }

        /// <summary>0x40, header, status (alarm code, application status, leak status), clock (hour,
        /// minute, second), value.</summary>
        public override byte[] AlarmPayload()
        {
            byte[] clock = { (byte)Clock.Hour, (byte)Clock.Minute, (byte)Clock.Second };
            return ModemStandIn.Concat(new byte[] { 0x40 }, Header(), new[] { AlarmCode, Parameter(0x01, 1)[0], Parameter(0x02, 1)[0] }, clock, Be(AlarmValue, 2));
        }

        public override void RaiseAlarm(ModemStandIn modem)
        {
            modem.Send(0x40, ModemStandIn.Concat(AddressBytes, AlarmPayload()));
        }

        /// <summary>Sends a bubble-up frame: its header and the reading answer for these parameters.</summary>
        public void SendBubbleUp(ModemStandIn modem, params byte[] ids)
        {
            modem.Send(0x91, ModemStandIn.Concat(AddressBytes, new byte[14], Header(), ReadAnswer(ids)));
        }
    }
}
