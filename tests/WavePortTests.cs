/*
 * Exercises WavePort, the link to the simulated modem, directly: startup and reconnect, modem
 * radio parameters, remote exchanges, polling, broadcast and configuration-driven Get and Set.
 * Each test takes a StandIn whose Port is already open to its Modem. Modules added to the modem
 * answer the radio requests the port sends, and tests check either the returned hex text or the
 * bytes the modem and modules recorded. Replies echo the request code with bit 0x80 set, so 20
 * comes back as a0, 28 as a8, 06 as 86 and 12 as 92. FragmentingModule splits one reply over
 * several frames to test reassembly.
 */
using System;
using System.Linq;
using System.Threading;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WavePortTests
{
    [Fact]
    public void InitWritesStartupParametersAndCloseThenInitAgainStillDeliversAlarms()
    {
        using (var s = new StandIn())
        {
            // Opening the port has already written modem radio parameters 2 and 12 with these
            // bytes.
            Assert.Equal(new byte[] { 0x4C, 0x04 }, s.Modem.RadioParams[2]);
            Assert.Equal(new byte[] { 0x14 }, s.Modem.RadioParams[12]);
            var talk = s.Modem.Add(new WaveTalkModule("011500000002"));
            // Close, then Init with a configuration file, host and TCP port, must reopen the link
            // and resume alarm delivery.
            s.Port.Close();
            Assert.False(s.Port.IsOpen());
            Assert.True(s.Port.Init(StandIn.OutputFile("wavetalk.xml"), "127.0.0.1", s.Modem.Port));
            IRenvetraEvent got = null;
            s.Port.Alarm += (sender, e) => got = e;
            Thread.Sleep(300);
            s.Modem.PushAlarm(talk.Address);
            for (int i = 0; i < 50 && got == null; i++)
                Thread.Sleep(100);
            Assert.NotNull(got);
            Assert.Equal(talk.Address, got.GetAddress());
            Assert.Equal("AlarmWaveTalk", got.GetSensor());
            string error = null;
            // ResetAlarm answers 1 and sends a c0 message carrying the 01 argument, which the
            // module records as C0 01.
            Assert.Equal("1", s.Port.ResetAlarm(talk.Address, null, "01", ref error));
            Assert.True(s.Port.GetFirmware(ref error));   // a round trip: the message went before it
            Assert.Equal(new byte[] { 0xC0, 0x01 }, talk.AlarmResets[0]);
        }
    }

    [Fact]
    public void InitFailsCleanlyOnAWrongPortOrAModemOfAnotherFamily()
    {
        using (var s = new StandIn())
        {
            var port = new WavePort();
            // Nothing answers on TCP port 1, so Init fails.
            Assert.False(port.Init(null, "127.0.0.1", 1));
            Assert.Equal(-1, port.GetCommPortNumber());   // the failed link has no name yet
            // With the modem address changed from the StandIn's 0112 family to 0115, Init refuses
            // the modem and leaves the port closed. Open connects to the same modem without that
            // check.
            s.Modem.Address = "011500000001";
            Assert.False(port.Init(null, "127.0.0.1", s.Modem.Port));
            Assert.False(port.IsOpen());
            Assert.True(port.Open(null, "127.0.0.1", s.Modem.Port));
            port.Close();
        }
    }

    [Fact]
    public void ModemParametersWrittenAreReadBack()
    {
        using (var s = new StandIn())
        {
            WavePort p = s.Port;
            int wakeUp = 0; short value = 0; bool flag = false; string text = null;
            Assert.True(p.SetWakeUp(20)); Assert.True(p.GetWakeUp(ref wakeUp)); Assert.Equal(20, wakeUp);
            Assert.True(p.SetWakeUpLength(500)); Assert.True(p.GetWakeUpLength(ref value)); Assert.Equal(500, value);
            Assert.True(p.SetWakeUpLong(true)); Assert.True(p.GetWakeUpLong(ref flag)); Assert.True(flag);
            Assert.True(p.SetWakeUpLong(false)); Assert.True(p.GetWakeUpLong(ref flag)); Assert.False(flag);
            // A polling table is a count byte followed by six-byte addresses: here 01 plus one
            // address.
            Assert.True(p.SetPollingTable("01011500000001")); Assert.True(p.GetPollingTable(ref text)); Assert.Equal("01011500000001", text);
            // Ten entries make the stored table one count byte (10) plus 10 × 6 = 60 address
            // bytes, 61 in all.
            Assert.True(p.SetPollingTable("0a" + string.Concat(Enumerable.Range(1, 10).Select(i => "0027700" + i.ToString("d8")))));
            Assert.Equal(10, s.Modem.RadioParams[8][0]); Assert.Equal(61, s.Modem.RadioParams[8].Length);
            // Radio parameter 0 is written and read back as hex text through the same ref string.
            text = "05"; Assert.True(p.WriteRadioParam(0, ref text)); Assert.True(p.ReadRadioParam(0, ref text)); Assert.Equal("05", text);
            Assert.True(p.GetRadioAddress(ref text)); Assert.Equal("011200000001", text);
            Assert.Equal(-1, p.GetCommPortNumber());   // a TCP link has no COM number
            Assert.True(p.GetFirmware(ref text)); Assert.Equal("02050012", text);
            // SetParam and GetParam use different ids for the same setting: what 0x44 writes, 0x54
            // reads. A value of 11 is refused by SetParam.
            Assert.True(p.SetParam(0x44, 3)); Assert.True(p.GetParam(0x54, ref value)); Assert.Equal(3, value);
            Assert.False(p.SetParam(0x44, 11));
            Assert.True(p.SetPhysicalConfiguration0("12")); Assert.True(p.GetPhysicalConfiguration0(out text)); Assert.Equal("12", text);
            // The GetFirmware after TestMode and ResetTestMode waits for a reply, so the modem has
            // handled the command before its TestMode is checked.
            Assert.True(p.TestMode(2)); Assert.True(p.GetFirmware(ref text)); Assert.Equal(2, s.Modem.TestMode);
            Assert.True(p.ResetTestMode()); Assert.True(p.GetFirmware(ref text)); Assert.Equal(0, s.Modem.TestMode);
            // With SplitFrames, the modem sends each answer in pieces, and the port still
            // reassembles the same firmware text.
            s.Modem.SplitFrames = true; Assert.True(p.GetFirmware(ref text)); Assert.Equal("02050012", text);
            s.Modem.Stop(); Assert.False(p.ReadRadioParam(0, ref text));   // no answer once the link is gone
        }
    }

    [Fact]
    public void SetRadioAddressStaysBehindItsPassword()
    {
        using (var s = new StandIn())
        {
            string error;
            // A wrong password gets false with Access denied, and the radio address read back is
            // still the original.
            Assert.False(s.Port.SetRadioAddress("011200000002", "guess", out error));
            Assert.Equal("Access denied", error);
            string address = null;
            Assert.True(s.Port.GetRadioAddress(ref address));
            Assert.Equal("011200000001", address);
        }
    }

    /// <summary>A module whose answer comes in as many fragments as the request asks.</summary>
    class FragmentingModule : RemoteModule
    {
        public FragmentingModule(string address) : base(address) { }
        /// <summary>
        /// For request 0x06, returns frame[1] fragments, fragment i being 86, i, i × 0x11, so a
        /// count byte of 3 gives 860111, 860222 and 860333. Any other request gets the base
        /// module's answer.
        /// </summary>
        public override System.Collections.Generic.List<byte[]> Exchange(byte[] frame)
        {
            var fragments = new System.Collections.Generic.List<byte[]>();
            for (byte i = 1; i <= frame[1]; i++)
                fragments.Add(new byte[] { (byte)(frame[0] + 0x80), i, (byte)(i * 0x11) });
            return frame[0] == 0x06 ? fragments : base.Exchange(frame);
        }
    }

    [Fact]
    public void RadioExchangesReachTheModule()
    {
        using (var s = new StandIn())
        {
            WavePort p = s.Port;
            var talk = s.Modem.Add(new WaveTalkModule("011500000001"));
            var multi = s.Modem.Add(new FragmentingModule("011500000002"));
            string error = null;
            // The reply a0 15 40 0a 01 answers request 20; GetRemoteType below reads it as type
            // 0x15, RSSI 0x40, wake-up 0x0A and host 0x01.
            Assert.Equal("a01540" + "0a01", p.RadioExchange(talk.Address, "20", null, 2000, ref error));
            // The third argument, 01 plus the fragmenting module's address, ends up as modem radio
            // parameter 7, as the next assertion shows. The a8 reply carries protocol 0100 and
            // version 0205.
            Assert.Equal("a8560100" + "0205", p.RadioExchange(talk.Address, "28", "01" + multi.Address, 2000, ref error));
            Assert.Equal(new byte[] { 0x01, 0x01, 0x15, 0x00, 0x00, 0x00, 0x02 }, s.Modem.RadioParams[7]);
            // RadioPacket joins all fragments of a multi-frame reply in arrival order.
            Assert.Equal("860111" + "860222" + "860333", p.RadioPacket(multi.Address, "0603", null, 2000, ref error));
            // RadioExchangeEcho with both flags set gives the same reply text as RadioExchange.
            Assert.Equal("a015400a01", p.RadioExchangeEcho(talk.Address, "20", null, 2000, true, true, ref error));
            // A one-way message: a null result with a null error means it was sent.
            Assert.Null(p.RadioMessage(talk.Address, "c005", null, ref error));
            Assert.Null(error);
            // Service 12 replies 92 followed by the module clock as date bytes.
            Assert.Equal("92" + RemoteModule.Hex(RemoteModule.DateBytes(talk.Clock)), p.RadioService(talk.Address, "12", null, 2000, ref error));
            short type, rssi, wake, host; string protocol, version;
            Assert.True(p.GetRemoteType(talk.Address, out type, out rssi, out wake, out host, out error), error);
            Assert.Equal(new short[] { 0x15, 0x40, 0x0A, 0x01 }, new[] { type, rssi, wake, host });
            Assert.True(p.GetRemoteFirmwareVersion(talk.Address, out protocol, out version, out error), error);
            Assert.Equal("0100", protocol);
            Assert.Equal("0205", version);
            // An address no module answers gives null with the radio error text.
            Assert.Null(p.RadioExchange("011500000099", "20", null, 1000, ref error));
            Assert.Equal("radio communication error", error);
        }
    }

    [Fact]
    public void PollingAndBroadcastCollectEveryModulesAnswer()
    {
        using (var s = new StandIn())
        {
            WavePort p = s.Port;
            var a = s.Modem.Add(new WaveTalkModule("011500000001"));
            var b = s.Modem.Add(new WaveTalkModule("011500000002"));
            b.Rssi = 0x22;
            // The table holds count 02 then both addresses; a answers with RSSI 0x40 and b with
            // 0x22.
            Assert.True(p.SetPollingTable("02" + a.Address + b.Address));
            string error = null;
            // Without the flag, each reply is followed by one space, including the last.
            Assert.Equal("a015400a01 a015220a01 ", p.RadioExchangePolling("20", ref error));
            // With the flag, each entry is the address, a length byte 05 for the five reply bytes,
            // then the reply. Entries are separated by one space with no trailing space.
            Assert.Equal("01150000000105a015400a01 01150000000205a015220a01", p.RadioExchangePolling("20", ref error, true));
            // A broadcast to ffffffffffff collects the address plus reply of each module, joined
            // by commas.
            Assert.Equal(a.Address + "a015400a01," + b.Address + "a015220a01", p.RadioBroadcast("20", "ffffffffffff", 2000, ref error));
        }
    }
}

public class WavePortConfigTests
{
    /// <summary>
    /// Each byte element maps a parameter offset to an attribute id with a size and a type. Lsb
    /// lists the families, or all, whose bytes go low byte first. Bits splits a byte into named
    /// bits, and Date holds six date bytes. The get and set elements list the offsets each one
    /// carries.
    /// </summary>
    const string Config = "<config>"
        + "<byte offset=\"1A\" id=\"Foo\" size=\"2\" type=\"\" Lsb=\"0c,15,1c\"/>"
        + "<byte offset=\"1B\" id=\"Bar\" size=\"4\" type=\"IEEEFloat\" Lsb=\"all\"/>"
        + "<byte offset=\"20\" id=\"Flags\" size=\"1\" type=\"Bits\"><bit id=\"A\" offset=\"0\"/><bit id=\"B\" offset=\"1\"/></byte>"
        + "<byte offset=\"90\" id=\"When\" size=\"6\" type=\"Date\"/>"
        + "<get id=\"GetFoo\"><receive prefix=\"90\"><p offset=\"1A\"/><p offset=\"1B\"/><p offset=\"20\"/></receive></get>"
        + "<set id=\"SetFoo\"><receive prefix=\"91\"><p offset=\"1A\"/><p offset=\"20\"/><p offset=\"90\"/></receive></set>"
        + "</config>";

    [Fact]
    public void ConfigurationDrivenSetThenGetReadsBack()
    {
        // SwitchConfiguration finds this file by bare name first, and later by its full path.
        string path = StandIn.OutputFile("generic-test.xml");
        System.IO.File.WriteAllText(path, Config);
        using (var s = new StandIn())
        {
            var module = s.Modem.Add(new RemoteModule("011500000009"));
            Assert.True(s.Port.SwitchConfiguration("generic-test.xml"));
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<Foo Foo=\"1280\" A=\"True\" B=\"False\" When=\"07/03/2025 03:04\"/>");
            System.Xml.XmlElement draft = doc.DocumentElement;
            // Set encodes Foo, bits A and B, and When from the draft into module parameters. The
            // draft is passed by ref and shown on failure.
            Assert.True(s.Port.Set(module.Address, null, "SetFoo", ref draft), draft.OuterXml);
            // 1280 = 0x0500, stored low byte first.
            Assert.Equal(new byte[] { 0x00, 0x05 }, module.Parameters[0x1A]);   // family 15 of the Lsb list
            Assert.Equal(RemoteModule.DateBytes(new DateTime(2025, 3, 7, 3, 4, 0)), module.Parameters[0x90]);   // the form Get gives
            // Bar is written with BitConverter as four float bytes and read back as 25.
            module.Parameters[0x1B] = BitConverter.GetBytes(25.0f);
            doc.LoadXml("<Foo/>");
            draft = doc.DocumentElement;
            Assert.True(s.Port.Get(module.Address, null, "GetFoo", ref draft), draft.OuterXml);
            Assert.Equal("1280", draft.GetAttribute("Foo"));
            Assert.Equal("25", draft.GetAttribute("Bar"));
            Assert.Equal("True", draft.GetAttribute("A"));
            Assert.Equal("False", draft.GetAttribute("B"));
            // Switching to another file and back by full path reloads it, with the document's
            // BaseURI naming that path.
            Assert.True(s.Port.SwitchConfiguration("wavetalk.xml"));
            Assert.True(s.Port.SwitchConfiguration(path));
            Assert.Equal(path, new Uri(s.Port.doc.BaseURI).LocalPath);
        }
    }
}
