// Part of the modem stand-in (see ModemStandIn.cs): a WaveTank level sensor (family 3A). Besides
// what RemoteModule answers, it keeps a current level (01), a datalog
// (03: the last 48 records; 06: a range of records, in fragments of up to 64) and its high and low
// level overflow events (05). Levels are raw 2-byte values, 0x1000 = 100 %. Its operation mode
// and status are the configuration parameters 01 and 20 (bits), and the datalog count parameter
// 0B is the number of records in its datalog.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveTankModule : RemoteModule
    {
        public const byte OperationModesOffset = 0x01, StatusOffset = 0x20, DatalogCountOffset = 0x0B;
        public const int RecordsPerFragment = 64;

        public class Overflow
        {
            public byte Sensor;
            public DateTime Date;
            public ushort Duration, Level;
        }

        public ushort Level;
        /// <summary>Datalog records, oldest first; record "age" 0 is the last one.</summary>
        public readonly List<ushort> Datalog = new List<ushort>();
        /// <summary>Date of the last datalog record; null: none yet (sent as FF).</summary>
        public DateTime? DatalogDate;
        /// <summary>Up to 5 events each; missing ones are sent with an FF date.</summary>
        public readonly List<Overflow> Highs = new List<Overflow>(), Lows = new List<Overflow>();
        /// <summary>Bytes left off the end of the last extended-datalog fragment (a reply cut short).</summary>
        public int LastFragmentCut;

        public WaveTankModule() : this("013a00000001") { }
        public WaveTankModule(string address) : base(address) { }

        public override List<byte[]> Exchange(byte[] frame)
        {
            byte opMode = Parameter(OperationModesOffset, 1)[0], status = Parameter(StatusOffset, 1)[0];
            switch (frame[0])
            {
                case 0x01:
                    return One(ModemStandIn.Concat(new byte[] { 0x81, opMode, status }, Be(Level, 2)));
                case 0x03:
                    return One(ModemStandIn.Concat(new byte[] { 0x83, opMode, status },
                        Enumerable.Range(0, 48).Reverse().SelectMany(age => Be(age < Datalog.Count ? Datalog[Datalog.Count - 1 - age] : (ushort)0, 2)).ToArray(),
                        Date(DatalogDate)));
                case 0x05:
                    return One(ModemStandIn.Concat(new byte[] { 0x85 }, Events(Highs), Events(Lows)));
                case 0x06:
                    return ExtendedDatalog((frame[1] << 8) | frame[2], (frame[3] << 8) | frame[4]);
                case 0x10:
                    Parameters[DatalogCountOffset] = Be((ushort)Datalog.Count, 2);
                    return base.Exchange(frame);
                default:
                    return base.Exchange(frame);
            }
        }

        /// <summary>Records of age start .. start+count-1 (those there are), oldest first: frame 1
        /// `86 01 n date6 A B levels`, frame k `86 k n A B levels`, A/B the ages of its first/last
        /// record; `86 FF` when there is none.</summary>
        List<byte[]> ExtendedDatalog(int count, int start)
        {
            int oldest = Math.Min(start + count, Datalog.Count) - 1;
            if (oldest < start)
                return One(new byte[] { 0x86, 0xFF });
            int n = (oldest - start) / RecordsPerFragment + 1;
            var frames = new List<byte[]>();
            for (int k = 1, a = oldest; k <= n; k++, a -= RecordsPerFragment)
            {
                int b = Math.Max(a - RecordsPerFragment + 1, start);
                frames.Add(ModemStandIn.Concat(new byte[] { 0x86, (byte)k, (byte)n },
                    k == 1 ? Date(DatalogDate) : new byte[0], Be((ushort)a, 2), Be((ushort)b, 2),
                    Enumerable.Range(b, a - b + 1).Reverse().SelectMany(age => Be(Datalog[Datalog.Count - 1 - age], 2)).ToArray()));
            }
            frames[n - 1] = frames[n - 1].Take(frames[n - 1].Length - LastFragmentCut).ToArray();
            return frames;
        }

        static byte[] Events(List<Overflow> events)
        {
            return Enumerable.Range(0, 5).SelectMany(i => i < events.Count
                ? ModemStandIn.Concat(new[] { events[i].Sensor }, DateBytes(events[i].Date), Be(events[i].Duration, 2), Be(events[i].Level, 2))
                : ModemStandIn.Concat(new byte[1], Date(null), new byte[4])).ToArray();
        }

        static byte[] Date(DateTime? date)
        {
            return date.HasValue ? DateBytes(date.Value) : Enumerable.Repeat((byte)0xFF, 6).ToArray();
        }
    }
}
