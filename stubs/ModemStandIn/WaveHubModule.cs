// Part of the modem stand-in (see ModemStandIn.cs): a WaveHub module (family 1C), a hub that keeps
// a table of up to 50 radio sensors in fixed slots, the last data it read from each of them, the
// periodic request it sends them, its friendly name and its clock. It answers WaveHub's requests
// from that state: the sensor table in blocks of 8 slots (16 -> 96), the sensor data in blocks
// of at most 242 bytes (18 -> 98, 32 -> B2), a refresh (30, 34) reads each sensor's Reading into
// its data, and its alarm is the sensor connect (50 FF) / disconnect (50 00) message.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveHubModule : RemoteModule
    {
        public class Sensor
        {
            public ushort Id;
            public byte[] Address = new byte[6];
            public byte Group;
            public byte RepeaterCount;
            public byte[] Repeaters = new byte[18];
            /// <summary>What the sensor answers when the hub reads it; null: out of reach.</summary>
            public byte[] Reading;
            /// <summary>The data the hub holds from its last successful read (null: none yet).</summary>
            public byte[] Data;
            public DateTime Updated;
            public bool LastExchangeOk = true;

            public byte Status { get { return (byte)((Data == null ? 1 : 0) | (LastExchangeOk ? 0 : 2)); } }
        }

        public const byte NbSensorOffset = 0x02;
        public readonly Sensor[] Table = new Sensor[50];
        public byte[] FriendlyName = Enumerable.Repeat((byte)' ', 32).ToArray();
        public byte[] PeriodicData = new byte[0];
        public byte TestMode;
        public byte[] TestAddress;

        public WaveHubModule() : this("011c00000001") { }
        public WaveHubModule(string address) : base(address)
        {
            AlarmCode = 0x50;                   // sensor connect (Status FF) or disconnect (Status 00)
            Status = 0xFF;
        }

        public IEnumerable<Sensor> Sensors { get { return Table.Where(s => s != null); } }

        public Sensor Find(int id)
        {
            return Sensors.FirstOrDefault(s => s.Id == id);
        }

        public override List<byte[]> Exchange(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x10:
                    Parameters[NbSensorOffset] = new byte[] { (byte)Sensors.Count() };
                    return base.Exchange(frame);
                case 0x14:
                    return One(ModemStandIn.Concat(new byte[] { 0x94 }, FriendlyName));
                case 0x15:
                    FriendlyName = ModemStandIn.Slice(frame, 1, frame.Length - 1);
                    return One(new byte[] { 0x95, 0x00 });
                case 0x16:
                    return SensorBase();
                case 0x18:
                    return DataBlocks(0x98, Sensors);
                case 0x32:
                    return DataBlocks(0xB2, Ids(frame).Select(Find).Where(s => s != null));
                case 0x1F:
                    TestMode = frame[1];
                    TestAddress = frame.Length >= 8 ? ModemStandIn.Slice(frame, 2, 6) : null;
                    return null;                // the hub leaves for test mode without answering
                case 0x22:
                    return One(ModemStandIn.Concat(new byte[] { 0xA2, (byte)PeriodicData.Length }, PeriodicData));
                case 0x23:
                    PeriodicData = ModemStandIn.Slice(frame, 2, frame[1]);
                    return One(new byte[] { 0xA3, 0x00 });
                case 0x24:
                    Array.Clear(Table, 0, Table.Length);
                    return One(new byte[] { 0xA4, 0x00 });
                case 0x25:
                    return One(new byte[] { 0xA5, Remove(Ids(frame)), (byte)Sensors.Count() });
                case 0x26:
                    return One(new byte[] { 0xA6, Add(frame), (byte)Sensors.Count() });
                case 0x30:
                    return One(new byte[] { 0xB0, Refresh(Sensors) });
                case 0x34:
                    List<Sensor> found = Ids(frame).Select(Find).ToList();
                    byte status = Refresh(found.Where(s => s != null));
                    return One(new byte[] { 0xB4, found.Contains(null) ? (byte)0xFF : status });
                default:
                    return base.Exchange(frame);
            }
        }

        /// <summary>The IDs of a `NN ID(2)xNN` request.</summary>
        static IEnumerable<int> Ids(byte[] frame)
        {
            return Enumerable.Range(0, frame[1]).Select(i => frame[2 + 2 * i] << 8 | frame[3 + 2 * i]);
        }

        /// <summary>`26 NN {ID(2) addr(6) grp(1) repCount(1) reps(18)}xNN`: each into its own slot
        /// if the ID is known, else the first free one; FF when the table is full.</summary>
        byte Add(byte[] frame)
        {
            for (int i = 0, p = 2; i < frame[1]; i++, p += 28)
            {
                var sensor = new Sensor
                {
                    Id = (ushort)(frame[p] << 8 | frame[p + 1]),
                    Address = ModemStandIn.Slice(frame, p + 2, 6),
                    Group = frame[p + 8],
                    RepeaterCount = frame[p + 9],
                    Repeaters = ModemStandIn.Slice(frame, p + 10, 18),
                };
                int slot = Array.FindIndex(Table, s => s != null && s.Id == sensor.Id);
                if (slot < 0)
                    slot = Array.IndexOf(Table, null);
                if (slot < 0)
                    return 0xFF;
                Table[slot] = sensor;
            }
            return 0x00;
        }

        byte Remove(IEnumerable<int> ids)
        {
            byte status = 0x00;
            foreach (int id in ids)
            {
                int slot = Array.FindIndex(Table, s => s != null && s.Id == id);
                if (slot < 0)
                    status = 0xFF;
                else
                    Table[slot] = null;
            }
            return status;
        }

        /// <summary>The hub reads each sensor now: its Reading becomes its data, dated by the hub's clock.</summary>
        byte Refresh(IEnumerable<Sensor> sensors)
        {
            foreach (Sensor s in sensors)
            {
                s.LastExchangeOk = s.Reading != null;
                if (s.Reading != null)
                {
                    s.Data = s.Reading;
                    s.Updated = Clock;
                }
            }
            return 0x00;
        }

        /// <summary>One block per 8 slots up to the last used one:
        /// `96 bloc total nbSensors nbInBlock` + nbInBlock x `ID(2) addr(6) grp(1) repCount(1) reps(18)`.</summary>
        List<byte[]> SensorBase()
        {
            int used = Array.FindLastIndex(Table, s => s != null) + 1;
            int total = Math.Max(1, (used + 7) / 8);
            var blocks = new List<byte[]>();
            for (int b = 0; b < total; b++)
            {
                Sensor[] inBlock = Table.Skip(8 * b).Take(8).Where(s => s != null).ToArray();
                var block = new List<byte> { 0x96, (byte)(b + 1), (byte)total, (byte)Sensors.Count(), (byte)inBlock.Length };
                foreach (Sensor s in inBlock)
                {
                    block.Add((byte)(s.Id >> 8));
                    block.Add((byte)s.Id);
                    block.AddRange(s.Address);
                    block.Add(s.Group);
                    block.Add(s.RepeaterCount);
                    block.AddRange(s.Repeaters);
                }
                blocks.Add(block.ToArray());
            }
            return blocks;
        }

        /// <summary>`code bloc total nbInBlock` + records `ID(2) status` (no data) or
        /// `ID(2) status date6 size data`, as many as fit in 242 bytes per block.</summary>
        List<byte[]> DataBlocks(byte code, IEnumerable<Sensor> sensors)
        {
            var records = new List<List<byte[]>> { new List<byte[]>() };
            int size = 4;
            foreach (Sensor s in sensors)
            {
                byte[] record = new byte[] { (byte)(s.Id >> 8), (byte)s.Id, s.Status };
                if (s.Data != null)
                    record = ModemStandIn.Concat(record, DateBytes(s.Updated), new byte[] { (byte)s.Data.Length }, s.Data);
                if (size + record.Length > 242)
                {
                    records.Add(new List<byte[]>());
                    size = 4;
                }
                records.Last().Add(record);
                size += record.Length;
            }
            return records.Select((r, b) => ModemStandIn.Concat(new byte[] { code, (byte)(b + 1), (byte)records.Count, (byte)r.Count }, ModemStandIn.Concat(r.ToArray()))).ToList();
        }

        /// <summary>A connect or disconnect (AlarmCode 50) is `50 Status` alone; others as RemoteModule.</summary>
        public override byte[] AlarmPayload()
        {
            return AlarmCode == 0x50 ? new byte[] { AlarmCode, Status } : base.AlarmPayload();
        }
    }
}
