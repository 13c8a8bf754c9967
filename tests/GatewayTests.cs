/*
 * Checks that, after SetUsingWindowsService(true), the local port's calls pass through the
 * GatewayStandIn to the far ModemStandIn and its talk module. It then checks that switching the
 * service off sends them back to the local modem. The order matters: first a reset fails while no
 * gateway listens, then a dropped connection makes Init fail. Only after that does the full run of
 * exchanges, polling, parameters and alarms take place, ending with a close that must reach the
 * gateway's own port.
 */
using System;
using System.Threading;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class GatewayTests
{
    /// <summary>The port's local link is on one modem stand-in, the gateway's on another (address ...02).</summary>
    [Fact]
    public void CallsGoThroughTheGatewayServiceThenBackToTheLocalLink()
    {
        var far = new ModemStandIn { Address = "011200000002" };
        far.Start(0);
        var talk = far.Add(new WaveTalkModule());
        using (var s = new StandIn())
        using (var gateway = new GatewayStandIn("127.0.0.1", far.Port))
        {
            s.Port.SetUsingWindowsService(true);            // nothing listens on the gateway's port yet
            Assert.False(s.Port.ResetWavePort(0));
            gateway.Start();
            s.Port.SetUsingWindowsService(true);
            // Polls Drop for up to 2 s (20 × 100 ms), stopping as soon as it returns true.
            for (int i = 0; i < 20 && !gateway.Drop(); i++)
                Thread.Sleep(100);
            Assert.False(s.Port.Init(9600, 8, 0, 1, 0));    // the gateway reset the connection
            s.Port.SetUsingWindowsService(false);
            IRenvetraEvent alarm = null;
            s.Port.Alarm += (sender, e) => alarm = e;
            s.Port.SetUsingWindowsService(true);
            try
            {
                Assert.True(s.Port.Init(9600, 8, 0, 1, 0));
                Assert.True(s.Port.Open(19200, 7, 2, 1, 0));
                // The four settings passed to Open must reach the gateway unchanged; the fifth
                // argument is not checked.
                Assert.Equal(new[] { 19200, 7, 2, 1 }, new int[] { gateway.Baud, gateway.DataBits, gateway.Parity, gateway.StopBits });

                string error = null, value = null;
                // The talk module answers request 20 with a0 followed by the four values that
                // GetRemoteType decodes below: 15, 40, 0a and 01.
                Assert.Equal("a015400a01", s.Port.RadioExchange(talk.Address, "20", null, 1000, ref error));
                // A request of 151 bytes (20 followed by 150 zero bytes) must give null instead of
                // an answer.
                Assert.Null(s.Port.RadioExchange(talk.Address, "20" + new string('0', 300), null, 1000, ref error));
                Assert.Equal("a8560100" + "0205", s.Port.RadioPacket(talk.Address, "28", null, 1000, ref error));
                Assert.True(s.Port.SetPollingTable("01" + talk.Address));
                // The table holds one entry (count 01, then the 6-byte address), and its single
                // answer comes back followed by a space.
                Assert.Equal("a015400a01 ", s.Port.RadioExchangePolling("20", ref error));
                Assert.Equal("1", s.Port.ResetAlarm(talk.Address, null, "00", ref error));
                Assert.Single(talk.AlarmResets);
                // Parameter 5 is the modem's address, so reading far's address here shows the call
                // went through the gateway; the same read at the end gives the local modem's
                // address.
                Assert.True(s.Port.ReadRadioParam(5, ref value));
                Assert.Equal(far.Address, value);
                short group = 0;
                Assert.True(s.Port.SetGroupNumber(7));
                Assert.True(s.Port.GetGroupNumber(ref group));
                Assert.Equal(7, group);
                short type, rssi, wakeup, host;
                Assert.True(s.Port.GetRemoteType(talk.Address, out type, out rssi, out wakeup, out host, out error), error);
                Assert.Equal(new short[] { 0x15, 0x40, 0x0A, 0x01 }, new[] { type, rssi, wakeup, host });

                talk.Clock = new DateTime(2024, 12, 31, 12, 0, 0);
                for (int n = 1; n <= 2; n++)
                {
                    talk.Status = (byte)(0x20 + n);             // the port drops a repeated frame
                    far.PushAlarm(talk.Address);
                    // Waits up to 5 s for the gateway to have seen n alarms before the next push.
                    for (int i = 0; i < 50 && gateway.Alarms.Count < n; i++)
                        Thread.Sleep(100);
                }
                gateway.TimeFormat = "dd/MM/yyyy HH:mm:ss";     // a gateway writing another culture's dates
                Assert.True(gateway.PushAlarm());
                Thread.Sleep(1000);
                // Clears whatever the first push may have raised during the 1 s wait, so the
                // asserts below see only the second push.
                alarm = null;
                gateway.TimeFormat = "yyyy-MM-dd HH:mm:ss";
                Assert.True(gateway.PushAlarm());
                for (int i = 0; i < 50 && alarm == null; i++)
                    Thread.Sleep(100);
                Assert.NotNull(alarm);
                Assert.Equal(new[] { talk.Address, "34" }, new[] { alarm.GetAddress(), alarm.GetStatus() });
                Assert.Equal(talk.Clock, ((RenvetraEvent)alarm).time);
                // Closing the local port must close the gateway's port within 2 s.
                s.Port.Close();
                for (int i = 0; i < 20 && gateway.Port.IsOpen(); i++)
                    Thread.Sleep(100);
                Assert.False(gateway.Port.IsOpen());
            }
            finally
            {
                // Runs even when an assertion fails, so the read below always goes to the local
                // modem and far stops listening.
                s.Port.SetUsingWindowsService(false);
                far.Stop();
            }
            string local = null;
            Assert.True(s.Port.ReadRadioParam(5, ref local));
            Assert.Equal(s.Modem.Address, local);
        }
    }
}
