// Stand-in for the WavePort radio modem and the remote modules it reaches, a device that can't be
// had here. It serves the modem's serial frames over a loopback TCP socket, as the library's own
// IP2Serial transport reaches a networked modem (WavePort.Init(configXml, "127.0.0.1", port)),
// sends no ACK frames and ignores the ACK/NACK frames it gets. Every answer is computed from the
// state it keeps: the modem's address and parameters, and one RemoteModule per radio address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Renvetra.StandIn
{
    public partial class ModemStandIn
    {
        public string Address = "011200000001";
        public readonly Dictionary<byte, byte[]> RadioParams = new Dictionary<byte, byte[]>();
        public byte[] Firmware = { 0x02, 0x05, 0x00, 0x12 };
        public byte ComConso;                                   // 0x54 / 0x44
        public byte[] PhysicalConfiguration0 = { 0x00 };        // 0x66 / 0x64
        public byte[] PhysicalConfiguration1 = { 0x00 };        // 0x6E / 0x6C
        public byte TestMode;                                   // 0xB0
        public readonly Dictionary<string, RemoteModule> Modules = new Dictionary<string, RemoteModule>(StringComparer.OrdinalIgnoreCase);
        public int Port;
        /// <summary>Writes each frame in two parts a moment apart, as a network link may deliver it.</summary>
        public bool SplitFrames;

        TcpListener listener;
        readonly List<Stream> clients = new List<Stream>();

        public ModemStandIn()
        {
            RadioParams[2] = new byte[] { 0x4C, 0x04 };
            RadioParams[8] = new byte[] { 0x00 };
        }

        public T Add<T>(T module) where T : RemoteModule
        {
            Modules[module.Address] = module;
            return module;
        }

        /// <summary>Listens on 127.0.0.1 and the given port (0: any free one); returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (Stream s in clients)
                    s.Close();
                clients.Clear();
            }
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    Stream stream = client.GetStream();
                    lock (clients)
                        clients.Add(stream);
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(Stream stream)
        {
            try
            {
                while (true)
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                        break;
                    if (b != 0x02)
                        continue;                       // the leading FF of each frame
                    int len = stream.ReadByte();
                    if (len < 4)
                        continue;
                    byte[] body = new byte[len];        // CMD, data, CRC (2), ETX
                    for (int read = 0; read < len; )
                    {
                        int n = stream.Read(body, read, len - read);
                        if (n <= 0)
                            return;
                        read += n;
                    }
                    byte[] crcInput = new byte[len - 2];
                    crcInput[0] = (byte)len;
                    Array.Copy(body, 0, crcInput, 1, len - 3);
                    ushort crc = Crc(crcInput);
                    if (body[len - 1] != 0x03 || body[len - 3] != (byte)crc || body[len - 2] != (byte)(crc >> 8))
                        continue;
                    byte cmd = body[0];
                    if (cmd == 0x06 || cmd == 0x15)
                        continue;                       // ACK / NACK
                    byte[] data = new byte[len - 4];
                    Array.Copy(body, 1, data, 0, data.Length);
                    Handle(stream, cmd, data);
                }
            }
            catch (Exception) { }
            finally
            {
                lock (clients)
                    clients.Remove(stream);
                stream.Close();
            }
        }

        /// <summary>The modem's CRC-16: reflected polynomial 0x8408, initial value 0.</summary>
        public static ushort Crc(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int j = 0; j < 8; j++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return crc;
        }

        /// <summary>One frame as the modem writes it: FF, STX, LEN, CMD, data, CRC low first, ETX.</summary>
        public static byte[] Frame(byte cmd, byte[] data)
        {
            byte[] f = new byte[data.Length + 7];
            f[0] = 0xFF;
            f[1] = 0x02;
            f[2] = (byte)(data.Length + 4);
            f[3] = cmd;
            Array.Copy(data, 0, f, 4, data.Length);
            byte[] crcInput = new byte[data.Length + 2];
            Array.Copy(f, 2, crcInput, 0, crcInput.Length);
            ushort crc = Crc(crcInput);
            f[data.Length + 4] = (byte)crc;
            f[data.Length + 5] = (byte)(crc >> 8);
            f[data.Length + 6] = 0x03;
            return f;
        }

        void Write(Stream stream, byte cmd, byte[] data)
        {
            byte[] f = Frame(cmd, data);
            int first = SplitFrames ? f.Length / 2 : f.Length;
            lock (stream)
            {
                stream.Write(f, 0, first);
                if (first < f.Length)
                {
                    Thread.Sleep(50);
                    stream.Write(f, first, f.Length - first);
                }
            }
        }

        /// <summary>Sends an unsolicited frame to every connected client.</summary>
        public void Send(byte cmd, byte[] data)
        {
            Stream[] all;
            lock (clients)
                all = clients.ToArray();
            foreach (Stream s in all)
                Write(s, cmd, data);
        }

        /// <summary>Has the module at this address send its alarm.</summary>
        public void PushAlarm(string address)
        {
            Modules[address].RaiseAlarm(this);
        }

        public static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        public static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] r = new byte[count];
            Array.Copy(data, offset, r, 0, count);
            return r;
        }

        RemoteModule Find(byte[] address)
        {
            RemoteModule module;
            Modules.TryGetValue(RemoteModule.Hex(address), out module);
            return module;
        }

        static readonly byte[] OK = { 0x00 };

        void Handle(Stream s, byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case 0x50:                              // read radio parameter
                    byte[] value;
                    if (data[0] == 5)
                        value = RemoteModule.Bytes(Address);
                    else if (!RadioParams.TryGetValue(data[0], out value))
                        value = OK;
                    Write(s, 0x51, Concat(OK, value));
                    break;
                case 0x40:                              // write radio parameter
                    if (data[0] == 5)
                    {
                        Write(s, 0x41, new byte[] { 0x01 });
                        break;
                    }
                    RadioParams[data[0]] = Slice(data, 1, data.Length - 1);
                    Write(s, 0x41, OK);
                    break;
                case 0xA0:
                    Write(s, 0xA1, Firmware);
                    break;
                case 0x54:
                    Write(s, 0x55, new byte[] { 0x00, ComConso });
                    break;
                case 0x44:
                    ComConso = data[0];
                    Write(s, 0x45, OK);
                    break;
                case 0x66:
                    Write(s, 0x67, Concat(OK, PhysicalConfiguration0));
                    break;
                case 0x6E:
                    Write(s, 0x6F, Concat(OK, PhysicalConfiguration1));
                    break;
                case 0x64:
                    PhysicalConfiguration0 = data;
                    Write(s, 0x65, OK);
                    break;
                case 0x6C:
                    PhysicalConfiguration1 = data;
                    Write(s, 0x6D, OK);
                    break;
                case 0xB0:                              // test mode: the modem answers with an ACK only
                    TestMode = data.Length > 0 ? data[0] : (byte)0;
                    break;
                case 0x20:                              // frame (or multi-frame) exchange
                    Exchange(s, data);
                    break;
                case 0x22:                              // message: echo and/or result, as the module gives
                    {
                        RemoteModule module = Find(Slice(data, 0, 6));
                        List<byte[]> answers = module == null ? null : module.Message(Slice(data, 6, data.Length - 6));
                        if (answers == null)
                            Write(s, 0x31, OK);
                        else
                            foreach (byte[] answer in answers)
                                Write(s, 0x30, Concat(module.AddressBytes, answer));
                    }
                    break;
                case 0x26:                              // polling of the parameter 8 table
                    {
                        byte[] table = RadioParams[8];
                        for (int i = 0; i < table[0]; i++)
                        {
                            RemoteModule module = Find(Slice(table, 1 + 6 * i, 6));
                            byte[] answer = module == null ? null : module.Poll(data);
                            if (answer == null)
                                Write(s, 0x31, OK);
                            else
                                Write(s, 0x32, Concat(OK, module.AddressBytes, answer));
                        }
                    }
                    break;
                case 0x28:                              // broadcast: FF bytes of the destination match any
                    {
                        Write(s, 0x21, OK);
                        byte[] frame = Slice(data, 6, data.Length - 6);
                        var answers = new List<byte[]>();
                        foreach (RemoteModule module in Modules.Values)
                        {
                            bool match = true;
                            for (int i = 0; i < 6; i++)
                                match &= data[i] == 0xFF || data[i] == module.AddressBytes[i];
                            List<byte[]> answer = match ? module.Exchange(frame) : null;
                            if (answer != null && answer.Count > 0)
                                answers.Add(Concat(module.AddressBytes, answer[0]));
                        }
                        for (int i = 0; i < answers.Count; i++)
                            Write(s, 0x34, Concat(new byte[] { (byte)(i + 1), (byte)answers.Count, (byte)(i == answers.Count - 1 ? 1 : 0) }, answers[i]));
                    }
                    break;
                case 0x80:                              // service request
                    Service(s, data);
                    break;
                default:
                    OnOtherRequest(s, cmd, data);
                    break;
            }
        }

        void Exchange(Stream s, byte[] data)
        {
            RemoteModule module = Find(Slice(data, 0, 6));
            List<byte[]> answers = module == null ? null : module.Exchange(Slice(data, 6, data.Length - 6));
            if (answers == null || answers.Count == 0)
                Write(s, 0x31, OK);
            else if (answers.Count == 1)
                Write(s, 0x30, Concat(module.AddressBytes, answers[0]));
            else
                for (int i = 0; i < answers.Count; i++)
                    Write(s, 0x36, Concat(new byte[] { (byte)(i + 1), (byte)answers.Count, (byte)(i == answers.Count - 1 ? 1 : 0) }, module.AddressBytes, answers[i]));
        }

        void Service(Stream s, byte[] data)
        {
            if (data.Length > 7 && data[6] == 0x73 && data[7] == 0x00)
            {
                OnOtherRequest(s, 0x80, data);  // SDP request for a remote node (ModemStandIn.Sdp.cs)
                return;
            }
            RemoteModule module = Find(Slice(data, 0, 6));
            byte[] frame = Slice(data, 6, data.Length - 6);
            byte[] answer = module == null ? null : module.Service(frame);
            bool remoteType = frame.Length == 1 && (frame[0] == 0x20 || frame[0] == 0x28);
            if (remoteType)
                Write(s, 0x81, OK);
            if (answer == null)
                Write(s, 0x31, OK);
            else
                Write(s, remoteType ? (byte)0x81 : (byte)0x82, Concat(module.AddressBytes, answer));
        }

        /// <summary>Requests the switch above doesn't serve (SDP management).</summary>
        partial void OnOtherRequest(Stream s, byte cmd, byte[] data);

        /// <summary>Starts with one module of each kind; a line "alarm ADDRESS" on standard input pushes that module's alarm.</summary>
        public static void Main(string[] args)
        {
            var modem = new ModemStandIn();
            foreach (Type t in typeof(RemoteModule).Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(RemoteModule)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    modem.Add((RemoteModule)Activator.CreateInstance(t));
            int port = modem.Start(args.Length > 0 ? int.Parse(args[0]) : 5000);
            Console.WriteLine("Modem stand-in " + modem.Address + " on 127.0.0.1:" + port);
            foreach (RemoteModule m in modem.Modules.Values)
                Console.WriteLine("  module " + m.Address + " (" + m.GetType().Name + ")");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "alarm" && modem.Modules.ContainsKey(words[1]))
                    modem.PushAlarm(words[1]);
                else if (words.Length > 0)
                    Console.WriteLine("unknown: " + line);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
