// Short example: opens a WavePort over TCP, prints the modem's address and firmware, and the RSSI
// of one module read through WaveTalk.
// Usage: mono Example.exe [host] [port] [module address]
using System;
using System.IO;
using Renvetra;

class Example
{
    static int Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "127.0.0.1";
        int tcpPort = args.Length > 1 ? int.Parse(args[1]) : 5000;
        string module = args.Length > 2 ? args[2] : "011500000001";

        WavePort port = new WavePort();
        string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wavetalk.xml");
        if (!port.Init(config, host, tcpPort))
        {
            Console.WriteLine("No modem at " + host + ":" + tcpPort);
            return 1;
        }
        try
        {
            string address = null, firmware = null, rssi, error;
            port.GetRadioAddress(ref address);
            port.GetFirmware(ref firmware);
            Console.WriteLine("Modem address: " + address);
            Console.WriteLine("Modem firmware: " + firmware);

            WaveTalk talk = new WaveTalk();
            talk.Connect(port, null);
            if (talk.GetRSSI(module, null, out rssi, out error))
                Console.WriteLine("RSSI of " + module + ": " + rssi);
            else
                Console.WriteLine("RSSI of " + module + " not read: " + error);
            return 0;
        }
        finally
        {
            port.Close();
        }
    }
}
