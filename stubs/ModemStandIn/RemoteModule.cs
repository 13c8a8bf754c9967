// Part of the modem stand-in (see ModemStandIn.cs): one remote radio module, answering from a
// small state of its own. This base answers what every module shares: the configuration reads and
// writes by offset (10 -> 90, 11 -> 91), the clock (12 -> 92 date, 13 date -> 93), the RSSI/type
// (20 -> A0) and firmware (28 -> A8) requests, and no other request. Each module kind adds its own requests in a class of its own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvetra.StandIn
{
    public class RemoteModule
    {
        public readonly string Address;
        public readonly byte[] AddressBytes;
        /// <summary>Configuration parameters by offset, each as many bytes as its size.</summary>
        public readonly Dictionary<byte, byte[]> Parameters = new Dictionary<byte, byte[]>();
        public DateTime Clock = new DateTime(2024, 1, 1, 12, 0, 0);
        public byte EquipmentType, Rssi = 0x40, WakeUpPeriod = 0x0A, HostType = 0x01, AlarmCode = 0x01, Status;
        public byte[] Protocol = { 0x01, 0x00 }, Version = { 0x02, 0x05 };
        /// <summary>The frames C0.. (reset alarm) the module got.</summary>
        public readonly List<byte[]> AlarmResets = new List<byte[]>();

        public RemoteModule(string address)
        {
            Address = address.ToLower();
            AddressBytes = Bytes(Address);
            EquipmentType = AddressBytes[1];
        }

        public static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        public static string Hex(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("x2")));
        }

        /// <summary>A value as size bytes, most significant first.</summary>
        public static byte[] Be(uint value, int size)
        {
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();
        }

        public static List<byte[]> One(byte[] payload)
        {
            return payload == null ? null : new List<byte[]> { payload };
        }

        /// <summary>Six bytes day, month, year-2000, day of week, hour, minute (seven with seconds).</summary>
        public static byte[] DateBytes(DateTime d, bool seconds = false)
        {
            byte[] b = { (byte)d.Day, (byte)d.Month, (byte)(d.Year - 2000), (byte)d.DayOfWeek, (byte)d.Hour, (byte)d.Minute, (byte)d.Second };
            return seconds ? b : ModemStandIn.Slice(b, 0, 6);
        }

        public static DateTime ParseDate(byte[] b, int offset, bool seconds = false)
        {
            return new DateTime(2000 + b[offset + 2], b[offset + 1], b[offset], b[offset + 4], b[offset + 5], seconds ? b[offset + 6] : 0);
        }

        /// <summary>The parameter at this offset, zero-filled or cut to size.</summary>
        public byte[] Parameter(byte offset, int size)
        {
            byte[] value = new byte[size];
            byte[] stored;
            if (Parameters.TryGetValue(offset, out stored))
                Array.Copy(stored, value, Math.Min(size, stored.Length));
            return value;
        }

        /// <summary>Answer to a SEND_FRAME (0x20): the payloads of its frames, null for no answer.</summary>
        public virtual List<byte[]> Exchange(byte[] frame)
        {
            switch (frame[0])
            {
                case 0x10:
                    return One(ReadParameters(frame));
                case 0x11:
                    return One(WriteParameters(frame));
                case 0x12:
                    return One(ModemStandIn.Concat(new byte[] { 0x92 }, DateBytes(Clock)));
                case 0x13:
                    Clock = ParseDate(frame, 1);
                    return One(new byte[] { 0x93, 0x00 });
                case 0x20:
                    return One(new byte[] { 0xA0, EquipmentType, Rssi, WakeUpPeriod, HostType });
                case 0x28:
                    return One(ModemStandIn.Concat(new byte[] { 0xA8, 0x56 }, Protocol, Version));
                default:
                    return null;
            }
        }

        /// <summary>`10 NN (offset size)xNN` -> `90 NN (offset size value)xNN`.</summary>
        protected byte[] ReadParameters(byte[] frame)
        {
            var answer = new List<byte> { (byte)(frame[0] + 0x80), frame[1] };
            for (int i = 0, p = 2; i < frame[1]; i++, p += 2)
            {
                answer.Add(frame[p]);
                answer.Add(frame[p + 1]);
                answer.AddRange(Parameter(frame[p], frame[p + 1]));
            }
            return answer.ToArray();
        }

        /// <summary>`11 NN (offset size value)xNN` -> `91 NN (offset 00)xNN`, values stored.</summary>
        protected byte[] WriteParameters(byte[] frame)
        {
            var answer = new List<byte> { (byte)(frame[0] + 0x80), frame[1] };
            for (int i = 0, p = 2; i < frame[1]; i++)
            {
                Parameters[frame[p]] = ModemStandIn.Slice(frame, p + 2, frame[p + 1]);
                answer.Add(frame[p]);
                answer.Add(0x00);
                p += 2 + frame[p + 1];
            }
            return answer.ToArray();
        }

        /// <summary>Answer to a SEND_MESSAGE (0x22): the payloads of the 0x30 frames it sends back
        /// (echo first, then result); a reset alarm (C0) is taken silently.</summary>
        public virtual List<byte[]> Message(byte[] frame)
        {
            if (frame[0] == 0xC0)
            {
                AlarmResets.Add(frame);
                return new List<byte[]>();
            }
            List<byte[]> result = Exchange(frame);
            if (result == null)
                return null;
            byte[] echo = (byte[])frame.Clone();
            echo[0] += 0x80;
            var answers = new List<byte[]> { echo };
            answers.AddRange(result);
            return answers;
        }

        /// <summary>Answer to a polling request (0x26).</summary>
        public virtual byte[] Poll(byte[] frame)
        {
            List<byte[]> answer = Exchange(frame);
            return answer == null ? null : answer[0];
        }

        /// <summary>Answer to a service request (0x80): as to a frame exchange, none to an unknown request.</summary>
        public virtual byte[] Service(byte[] frame)
        {
            List<byte[]> answer = Exchange(frame);
            return answer == null ? null : answer[0];
        }

        /// <summary>The alarm data after the address: code, status, date.</summary>
        public virtual byte[] AlarmPayload()
        {
            return ModemStandIn.Concat(new byte[] { AlarmCode, Status }, DateBytes(Clock));
        }

        public virtual void RaiseAlarm(ModemStandIn modem)
        {
            modem.Send(0x30, ModemStandIn.Concat(AddressBytes, AlarmPayload()));
        }
    }
}
