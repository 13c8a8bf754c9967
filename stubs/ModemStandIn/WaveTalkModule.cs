// Part of the modem stand-in (see ModemStandIn.cs): a WaveTalk module (family 15). It answers the
// RSSI request 20 with A0, its type and its RSSI, as RemoteModule does.
namespace Renvetra.StandIn
{
    public class WaveTalkModule : RemoteModule
    {
        public WaveTalkModule() : this("011500000001") { }
        public WaveTalkModule(string address) : base(address) { }
    }
}
