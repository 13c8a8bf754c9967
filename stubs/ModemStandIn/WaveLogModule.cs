// Part of the modem stand-in (see ModemStandIn.cs): a WaveLog module (family 1E) with 4 inputs,
// 4 outputs, an event log and the parameter table of RemoteModule (status byte at offset 20, datalog
// count at 12, battery-life and sensor-default dates at 90 and 91). It answers the I/O state (01),
// output commands (02), the 8 newest events (03), a log reset (04), the extended datalog (06,
// 16 events per fragment, newest first: `Start` is the log index of the first event sent, 0 the
// oldest; an empty log answers fragment 0 of 0, a start past the log is refused with 86 FF), the
// clock (12/13), and takes a zero date written to 90 or 91 as "reset to the module's clock". Its
// alarm carries the input states and the clock with seconds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class WaveLogModule : RemoteModule
    {
        /// <summary>Input and output levels, bits 0-3 for channels 1-4.</summary>
        public byte Inputs, Outputs;
        /// <summary>The event log, oldest first: 9-byte records (input states, sensor/type, date with seconds).</summary>
        public readonly List<byte[]> Events = new List<byte[]>();
        /// <summary>Count and start of the last extended datalog request.</summary>
        public int RequestedCount, RequestedStart;

        public WaveLogModule() : this("011e00000001") { }
        public WaveLogModule(string address) : base(address) { }

        public static byte[] Event(byte states, byte sensorType, DateTime at)
        {
            return ModemStandIn.Concat(new[] { states, sensorType }, DateBytes(at, true));
        }

        byte Io { get { return (byte)((Inputs & 0x0F) | (Outputs << 4)); } }

        byte StatusByte { get { return Parameter(0x20, 1)[0]; } }

        public override List<byte[]> Exchange(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x01:
                    return One(new byte[] { 0x81, StatusByte, Io });
                case 0x02:                                  // channels, pulse types, levels: a pulse ends at rest
                    int held = frame[1] & ~frame[2];
                    Outputs = (byte)((Outputs & ~held | frame[3] & held) & 0x0F);
                    return One(new byte[] { 0x82, Io });
                case 0x03:
                    var datalog = new List<byte> { 0x83, StatusByte, Io };
                    for (int i = 1; i <= 8; i++)
                        datalog.AddRange(i <= Events.Count ? Events[Events.Count - i] : Enumerable.Repeat((byte)0xFF, 9));
                    return One(datalog.ToArray());
                case 0x04:
                    Events.Clear();
                    return One(new byte[] { 0x84 });
                case 0x06:
                    return ExtendedDatalog(frame[1] << 8 | frame[2], frame[3] << 8 | frame[4]);
                case 0x10:
                    Parameters[0x12] = new[] { (byte)(Events.Count >> 8), (byte)Events.Count };
                    return base.Exchange(frame);
                case 0x11:
                    List<byte[]> written = base.Exchange(frame);
                    foreach (byte offset in new byte[] { 0x90, 0x91 })
                        if (Parameters.ContainsKey(offset) && Parameters[offset].All(b => b == 0))
                            Parameters[offset] = DateBytes(Clock);
                    return written;
                default:
                    return base.Exchange(frame);
            }
        }

        /// <summary>`06 count(2) start(2)` -> fragments `86 n last first(2) lastIndex(2)` + events.</summary>
        List<byte[]> ExtendedDatalog(int count, int start)
        {
            RequestedCount = count;
            RequestedStart = start;
            if (Events.Count == 0)
                return One(new byte[] { 0x86, 0, 0, 0, 0, 0, 0 });
            if (count == 0 || start >= Events.Count)
                return One(new byte[] { 0x86, 0xFF });
            int end = Math.Max(0, start - count + 1), fragments = (start - end) / 16 + 1;
            var answers = new List<byte[]>();
            for (int f = 0; f < fragments; f++)
            {
                int a = start - 16 * f, b = Math.Max(end, a - 15);
                var fragment = new List<byte> { 0x86, (byte)(f + 1), (byte)fragments, (byte)(a >> 8), (byte)a, (byte)(b >> 8), (byte)b };
                for (int i = a; i >= b; i--)
                    fragment.AddRange(Events[i]);
                answers.Add(fragment.ToArray());
            }
            return answers;
        }

        public override byte[] AlarmPayload()
        {
            return ModemStandIn.Concat(new byte[] { AlarmCode, (byte)(Inputs & 0x0F) }, DateBytes(Clock, true));
        }
    }
}
