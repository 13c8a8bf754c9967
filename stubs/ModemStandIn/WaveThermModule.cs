// Part of the modem stand-in (see ModemStandIn.cs): a WaveTherm module of one of four kinds, told
// apart by the family byte of its address: 19/33 WaveTherm (two probes, temperatures as 16-bit
// sixteenths of a degree, FFFF for no probe), 29 PT100 and 28 PT1000 (single-precision floats,
// low byte first, FFFFFFFF for no probe), 06 Thermeter (one internal probe, coded as a WaveTherm).
// It keeps its probes, a datalog, level-overflow events, a clock and a flat parameter table
// (offsets as in WaveTherm/WaveTherm.xml), and answers from them: 01 temperatures, 03 datalog,
// 04 probe list, 05 level overflows, 06 extended datalog (several packets), 07 PT resistances,
// 10/11 table reads and writes, 12/13 clock; its alarm reports its latest level overflow.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveThermModule : RemoteModule
    {
        public class Probe
        {
            public string Id;                   // 8 bytes, hex (WaveTherm, Thermeter)
            public double Temperature, Resistance;
        }

        public class Overflow
        {
            public bool High;
            public byte Sensor;
            public DateTime Date;
            public ushort Duration;
            public double Value;
        }

        public const byte OperationModes = 0x01, MeasurePeriod = 0x05, DatalogCount = 0x0B, StatusByte = 0x20;
        /// <summary>The parameter table read and written by 10/11 frames (DatalogCount refreshed from
        /// Log on each read). A Thermeter's wake-up block is the 10 bytes from offset 01: op modes,
        /// -, status, five values, day-slice and day-period masks.</summary>
        public readonly byte[] Table = new byte[256];
        /// <summary>Probe 1 and 2; null when absent.</summary>
        public readonly Probe[] Probes = new Probe[2];
        /// <summary>Logged temperatures, oldest first; the newest was logged at LogDate.</summary>
        public readonly List<double> Log = new List<double>();
        public DateTime LogDate = new DateTime(2024, 1, 1, 11, 0, 0);
        public readonly List<Overflow> Overflows = new List<Overflow>();
        /// <summary>Records in each packet of the extended datalog.</summary>
        public int RecordsPerPacket;
        /// <summary>Bytes left off the end of the last extended-datalog packet (a reply cut short).</summary>
        public int LastPacketCut;

        public WaveThermModule() : this("011900000001") { }
        public WaveThermModule(string address) : base(address)
        {
            RecordsPerPacket = IsPT ? 32 : 64;
        }

        public bool IsPT { get { return EquipmentType == 0x28 || EquipmentType == 0x29; } }
        public bool IsThermeter { get { return EquipmentType == 0x06; } }

        /// <summary>A temperature as the module codes it; NaN codes an absent probe.</summary>
        public byte[] Code(double t)
        {
            if (IsPT)
                return double.IsNaN(t) ? new byte[] { 0xFF, 0xFF, 0xFF, 0xFF } : BitConverter.GetBytes((float)t);
            int v = double.IsNaN(t) ? 0xFFFF : (int)Math.Round(t * 16) & 0xFFFF;
            return new byte[] { (byte)(v >> 8), (byte)v };
        }

        public void Put(byte offset, params byte[] value)
        {
            Array.Copy(value, 0, Table, offset, value.Length);
        }

        byte[] Head(byte code)
        {
            return new byte[] { code, Table[OperationModes], Table[StatusByte] };
        }

        byte[] BothProbes(Func<Probe, double> value)
        {
            return ModemStandIn.Concat(Probes.Select(p => Code(p == null ? double.NaN : value(p))).ToArray());
        }

        /// <summary>The newest logged records first, padded with absent ones.</summary>
        byte[] Newest(int skip, int count)
        {
            return ModemStandIn.Concat(Enumerable.Range(skip, count).Select(i => Code(i < Log.Count ? Log[Log.Count - 1 - i] : double.NaN)).ToArray());
        }

        public override List<byte[]> Exchange(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x01:
                    return One(ModemStandIn.Concat(Head(0x81), BothProbes(p => p.Temperature)));
                case 0x03:
                    if (IsPT)
                        return One(ModemStandIn.Concat(Head(0x83), Newest(0, 24), DateBytes(LogDate), new[] { Table[MeasurePeriod] }));
                    return One(ModemStandIn.Concat(Head(0x83), Newest(0, 48), DateBytes(LogDate)));
                case 0x04:
                    Probe[] found = Probes.Where(p => p != null).ToArray();
                    if (IsPT)
                        return One(new byte[] { 0x84, (byte)found.Length });
                    return One(ModemStandIn.Concat(new byte[] { 0x84, (byte)found.Length }, ModemStandIn.Concat(found.Select(p => Bytes(p.Id)).ToArray())));
                case 0x05:
                    return One(ModemStandIn.Concat(new byte[] { 0x85 }, Overflows5(true), Overflows5(false)));
                case 0x06:
                    return ExtendedDatalog((frame[1] << 8) | frame[2], (frame[3] << 8) | frame[4]);
                case 0x07:
                    return One(ModemStandIn.Concat(Head(0x87), BothProbes(p => p.Resistance)));
                case 0x10:
                    Put(DatalogCount, (byte)(Log.Count >> 8), (byte)Log.Count);
                    var read = new List<byte> { 0x90, frame[1] };
                    for (int i = 0, p = 2; i < frame[1]; i++, p += 2)
                        read.AddRange(ModemStandIn.Concat(new[] { frame[p], frame[p + 1] }, ModemStandIn.Slice(Table, frame[p], frame[p + 1])));
                    return One(read.ToArray());
                case 0x11:
                    var written = new List<byte> { 0x91, frame[1] };
                    for (int i = 0, p = 2; i < frame[1]; i++, p += 2 + frame[p + 1])
                    {
                        Array.Copy(frame, p + 2, Table, frame[p], frame[p + 1]);
                        written.AddRange(new byte[] { frame[p], 0x00 });
                    }
                    return One(written.ToArray());
                default:
                    return base.Exchange(frame);
            }
        }

        /// <summary>Five records `sensor date6 duration(2) value`, the newest first; all FF when unused.</summary>
        byte[] Overflows5(bool high)
        {
            int size = IsPT ? 13 : 11;
            var records = Overflows.Where(o => o.High == high).OrderByDescending(o => o.Date)
                .Select(o => ModemStandIn.Concat(new[] { o.Sensor }, DateBytes(o.Date), new[] { (byte)(o.Duration >> 8), (byte)o.Duration }, Code(o.Value)))
                .Concat(Enumerable.Repeat(Enumerable.Repeat((byte)0xFF, size).ToArray(), 5));
            return ModemStandIn.Concat(records.Take(5).ToArray());
        }

        /// <summary>`06 count start`: the records from the start-th newest back, newest first, in packets
        /// `86 n last [date6 on the first] idxA(2) idxB(2) records`, idxA the log position (oldest = 0)
        /// of the packet's first record, idxB of its last; `86 FF` when no record is there.</summary>
        List<byte[]> ExtendedDatalog(int count, int start)
        {
            count = Math.Min(count, Log.Count - start);
            if (count <= 0)
                return One(new byte[] { 0x86, 0xFF });
            int packets = (count + RecordsPerPacket - 1) / RecordsPerPacket;
            var answer = new List<byte[]>();
            for (int n = 0; n < packets; n++)
            {
                int skip = start + n * RecordsPerPacket, inPacket = Math.Min(RecordsPerPacket, count - n * RecordsPerPacket);
                int idxA = Log.Count - 1 - skip, idxB = idxA - inPacket + 1;
                answer.Add(ModemStandIn.Concat(new byte[] { 0x86, (byte)(n + 1), (byte)packets },
                    n == 0 ? DateBytes(LogDate) : new byte[0],
                    new byte[] { (byte)(idxA >> 8), (byte)idxA, (byte)(idxB >> 8), (byte)idxB }, Newest(skip, inPacket)));
            }
            answer[packets - 1] = answer[packets - 1].Take(answer[packets - 1].Length - LastPacketCut).ToArray();
            return answer;
        }

        /// <summary>Code, status, date, then the latest level overflow: sensor, duration, value.</summary>
        public override byte[] AlarmPayload()
        {
            Overflow o = Overflows.OrderByDescending(e => e.Date).FirstOrDefault();
            if (o == null)
                return ModemStandIn.Concat(new byte[] { AlarmCode, Table[StatusByte] }, DateBytes(Clock));
            return ModemStandIn.Concat(new byte[] { AlarmCode, Table[StatusByte] }, DateBytes(o.Date),
                new[] { o.Sensor, (byte)(o.Duration >> 8), (byte)o.Duration }, Code(o.Value));
        }
    }

    public class PT100Module : WaveThermModule
    {
        public PT100Module() : this("012900000001") { }
        public PT100Module(string address) : base(address) { }
    }

    public class PT1000Module : WaveThermModule
    {
        public PT1000Module() : this("012800000001") { }
        public PT1000Module(string address) : base(address) { }
    }

    public class ThermeterModule : WaveThermModule
    {
        public ThermeterModule() : this("010600000001") { }
        public ThermeterModule(string address) : base(address) { }
    }
}
