// Part of the modem stand-in (see ModemStandIn.cs): a WaveFlow water-meter module (families 16, 30
// and 60; FlowMeterModule below is the flow meter, family 05). Its state: four counters, a datalog
// per counter (newest first) with the date of its last record, leak and reverse-leak events, the
// valve position, the clock and the configuration table by offset (operation mode at 01, whose low
// two bits give the counter count minus one, extended operation mode at 02, status at 20). It
// answers index 01/05/06, set index 02, datalog 03/07, leak events 04/08, date 12/13, the parameter
// table 18/19 (the same table as 10/11; 19 refuses the ids in ReadOnly), daily consumption 27 and
// the valve 30xx/31; RSSI 20, firmware 28 and the configuration reads/writes 10/11 as RemoteModule.
// Layouts are those the library reads; where it leaves a choice: an extended index (06) gives per
// counter the current index then its five latest logged values, a reverse-leak record (08) is
// meter, flow, detection and critical durations, two reserved bytes and the end date, and unused
// datalog slots read FFFFFFFF.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveFlowModule : RemoteModule
    {
        public const byte OpMode = 0x01, ExtOpMode = 0x02, PulseWeight = 0x03, MeasurePeriod = 0x07, LifeCounter = 0x0D, StatusByte = 0x20;
        public readonly uint[] Index = new uint[4];
        public readonly List<uint>[] Datalog = { new List<uint>(), new List<uint>(), new List<uint>(), new List<uint>() };
        public DateTime DatalogDate = new DateTime(2024, 1, 1, 0, 0, 0);
        public readonly List<Leak> LeakEvents = new List<Leak>();
        public readonly List<ReverseLeak> ReverseLeakEvents = new List<ReverseLeak>();
        /// <summary>The last position the valve was sent to: 00 open, 01 closed (30 00 / 30 01).</summary>
        public byte Valve;
        public byte Profile = 0x01, LeakStatus;
        public readonly HashSet<byte> ReadOnly = new HashSet<byte> { LifeCounter, 0x90, 0x91, 0x92, 0x93, 0x94, 0x95, 0x96 };

        public class Leak { public byte Type; public ushort Flow; public DateTime Date; }
        public class ReverseLeak { public byte Meter; public ushort Flow, DetectDuration, CriticalDuration; public DateTime End; }

        public WaveFlowModule() : this("011600000001") { }
        public WaveFlowModule(string address) : base(address) { }

        public int Counters { get { return (Parameter(OpMode, 1)[0] & 3) + 1; } }

        uint Logged(int counter, int i)
        {
            return i < Datalog[counter].Count ? Datalog[counter][i] : 0xFFFFFFFF;
        }

        /// <summary>The 24 datalog slots shared by the counters from `first` on (one or two of them).</summary>
        byte[] Slots(int first)
        {
            int n = Math.Max(1, Math.Min(2, Counters - first));
            var slots = new List<byte>();
            for (int c = first; c < first + n; c++)
                for (int i = 0; i < 24 / n; i++)
                    slots.AddRange(Be(Logged(c, i), 4));
            return slots.ToArray();
        }

        byte[] Head(byte code)
        {
            return new byte[] { code, Parameter(OpMode, 1)[0], Parameter(StatusByte, 1)[0] };
        }

        byte[] ExtendedIndex()
        {
            // per counter: the current index, then the five latest logged values; the first two of
            // each counter come counter by counter, then four-value blocks per counter
            int k = Counters;
            var values = Enumerable.Range(0, k).Select(c => new[] { Index[c] }.Concat(Enumerable.Range(0, 5).Select(i => Logged(c, i))).ToArray()).ToArray();
            var slots = new List<byte>(Head(0x86));
            for (int v = 0; v < 2; v++)
                for (int c = 0; c < k; c++)
                    slots.AddRange(Be(values[c][v], 4));
            for (int c = 0; c < k; c++)
                for (int v = 2; v < 6; v++)
                    slots.AddRange(Be(values[c][v], 4));
            return ModemStandIn.Concat(slots.ToArray(), DateBytes(DatalogDate), Parameter(MeasurePeriod, 1));
        }

        byte[] SetIndex(byte[] frame)
        {
            for (int c = 0, p = 2; c < 4 && p + 4 <= frame.Length; c++, p += 4)
                if ((frame[1] & (1 << c)) != 0)
                    Index[c] = (uint)((frame[p] << 24) | (frame[p + 1] << 16) | (frame[p + 2] << 8) | frame[p + 3]);
            return new byte[] { 0x82, 0x00 };
        }

        byte[] Leaks()
        {
            var answer = new List<byte> { 0x84 };
            for (int i = 0; i < 5; i++)
            {
                Leak e = i < LeakEvents.Count ? LeakEvents[i] : null;
                answer.Add(e == null ? (byte)0 : e.Type);
                answer.AddRange(Be(e == null ? 0u : e.Flow, 2));
                answer.AddRange(e == null ? Enumerable.Repeat((byte)0xFF, 6).ToArray() : DateBytes(e.Date));
            }
            return answer.ToArray();
        }

        byte[] ReverseLeaks()
        {
            var answer = new List<byte> { 0x88 };
            for (int i = 0; i < 4; i++)
            {
                ReverseLeak e = i < ReverseLeakEvents.Count ? ReverseLeakEvents[i] : new ReverseLeak();
                answer.Add(e.Meter);
                answer.AddRange(Be(e.Flow, 2));
                answer.AddRange(Be(e.DetectDuration, 2));
                answer.AddRange(Be(e.CriticalDuration, 2));
                answer.AddRange(new byte[2]);
                answer.AddRange(i < ReverseLeakEvents.Count ? DateBytes(e.End) : Enumerable.Repeat((byte)0xFF, 6).ToArray());
            }
            return answer.ToArray();
        }

        /// <summary>`19 EFM OpMode maskEFM maskOp NN (id size value)xNN` -> `99 EFM OpMode NN (id status)xNN`.</summary>
        byte[] WriteTable(byte[] frame)
        {
            Parameters[ExtOpMode] = new[] { (byte)((Parameter(ExtOpMode, 1)[0] & ~frame[3]) | (frame[1] & frame[3])) };
            Parameters[OpMode] = new[] { (byte)((Parameter(OpMode, 1)[0] & ~frame[4]) | (frame[2] & frame[4])) };
            var answer = new List<byte> { 0x99, Parameter(ExtOpMode, 1)[0], Parameter(OpMode, 1)[0], frame[5] };
            for (int i = 0, p = 6; i < frame[5]; i++, p += 2 + frame[p + 1])
            {
                bool refused = ReadOnly.Contains(frame[p]);
                if (!refused)
                    Parameters[frame[p]] = ModemStandIn.Slice(frame, p + 2, frame[p + 1]);
                answer.Add(frame[p]);
                answer.Add(refused ? (byte)0x01 : (byte)0x00);
            }
            return answer.ToArray();
        }

        byte[] DailyConsumption()
        {
            var answer = new List<byte> { 0xA7, Profile, Parameter(ExtOpMode, 1)[0], Parameter(OpMode, 1)[0], Parameter(StatusByte, 1)[0], LeakStatus };
            answer.AddRange(DateBytes(Clock, true));
            answer.Add(Rssi);
            answer.AddRange(Parameter(LifeCounter, 2));
            for (byte i = 0; i < 4; i++)
                answer.AddRange(Parameter((byte)(PulseWeight + i), 1));
            answer.AddRange(new byte[4]);
            answer.AddRange(DateBytes(DatalogDate, true));
            for (int c = 0; c < 4; c++)
                answer.AddRange(Be(Logged(c, 0), 4));
            for (int c = 0; c < 4; c++)
                answer.AddRange(Be(Index[c], 4));
            answer.AddRange(DateBytes(DatalogDate, true));
            answer.AddRange(ModemStandIn.Concat(Parameter(MeasurePeriod, 1), new byte[4]));
            answer.AddRange(Be((uint)Datalog[0].Count, 2));
            for (int c = 0; c < Counters; c++)
                for (int i = 0; i < 24 / Counters; i++)
                    answer.AddRange(Be(Logged(c, i), 4));
            return answer.ToArray();
        }

        public override List<byte[]> Exchange(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x01:
                    return One(ModemStandIn.Concat(Head(0x81), Index.Take(Counters).SelectMany(v => Be(v, 4)).ToArray()));
                case 0x05:
                    return One(ModemStandIn.Concat(Head(0x85), Index.SelectMany(v => Be(v, 4)).ToArray()));
                case 0x02:
                    return One(SetIndex(frame));
                case 0x03:
                case 0x07:
                    return One(ModemStandIn.Concat(Head((byte)(frame[0] + 0x80)), Slots(frame[0] == 0x03 ? 0 : 2), DateBytes(DatalogDate), Parameter(MeasurePeriod, 1)));
                case 0x06:
                    return One(ExtendedIndex());
                case 0x04:
                    return One(Leaks());
                case 0x08:
                    return One(ReverseLeaks());
                case 0x18:
                    byte[] read = ReadParameters(frame);
                    return One(ModemStandIn.Concat(new byte[] { 0x98, Parameter(ExtOpMode, 1)[0], Parameter(OpMode, 1)[0] }, ModemStandIn.Slice(read, 1, read.Length - 1)));
                case 0x19:
                    return One(WriteTable(frame));
                case 0x27:
                    return One(DailyConsumption());
                case 0x30:
                    if (frame[1] < 2)
                        Valve = frame[1];
                    return One(new byte[] { 0xB0, (byte)(frame[1] < 3 ? 0x00 : 0xFF) });
                case 0x31:
                    return One(new byte[] { 0xB1, Valve });
                default:
                    return base.Exchange(frame);
            }
        }
    }

    /// <summary>The flow meter (family 05): the same answers; its firmware (A1) and internal RSSI (A5)
    /// are configuration reads of its table, its wake-up block (01, 10 bytes) the one-byte
    /// parameters at offsets 01 to 0A.</summary>
    public class FlowMeterModule : WaveFlowModule
    {
        public FlowMeterModule() : base("010500000001") { }

        public override List<byte[]> Exchange(byte[] frame)
        {
            if (frame[0] == 0x10 && frame[2] == 0x01 && frame[3] == 0x0A)
                return One(ModemStandIn.Concat(new byte[] { 0x90, 0x01, 0x01, 0x0A }, Enumerable.Range(1, 10).Select(o => Parameter((byte)o, 1)[0]).ToArray()));
            return base.Exchange(frame);
        }
    }
}
