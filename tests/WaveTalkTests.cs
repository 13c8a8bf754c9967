/*
 * Connects a WaveTalk driver to the StandIn port, then checks that a module RSSI of 0x2A is
 * reported as decimal 42 and that Close also closes the shared port.
 */
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveTalkTests
{
    [Fact]
    public void ConnectGetRssiInDecimalAndClose()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var module = s.Modem.Add(new WaveTalkModule("011500000002"));
            module.Rssi = 0x2A;
            var talk = new WaveTalk();
            Assert.True(talk.Connect(s.Port, null));
            string rssi, error;
            Assert.True(talk.GetRSSI(module.Address, null, out rssi, out error), error);
            Assert.Equal("42", rssi);
            talk.Close();
            Assert.False(s.Port.IsOpen());
        }
    }
}
