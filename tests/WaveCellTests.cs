/*
 * Exercises the WaveCell API against a WaveCellModule added to the StandIn's modem, checking each
 * call by its results and by the module's own Table, Eeprom and Missed state. Connect runs first
 * in each test, adding the module and binding a WaveCell to the StandIn's port with the default
 * configuration. Hold fills the relay's table with values that follow from each entry's index, so
 * expected answers can be worked out by hand. Failures come back as false, with a text in the
 * error argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveCellTests
{
    /// <summary>
    /// Cell is the address every request goes to; Router serves as a route or path, and Unknown is
    /// in no table.
    /// </summary>
    const string Cell = "012400000001", Router = "011500000077", Unknown = "011500000099";

    static WaveCell Connect(StandIn s, out WaveCellModule module)
    {
        module = s.Modem.Add(new WaveCellModule());
        var cell = new WaveCell();
        Assert.True(cell.Connect(s.Port, null));
        return cell;
    }

    /// <summary>Puts n modules in the relay's table, RSSI i + 1 and status 0x80 + i.</summary>
    static string[] Hold(WaveCellModule module, int n)
    {
        // Entry i (from 0) gets address 0115000000 plus i + 1 in two hex digits, RSSI i + 1 and
        // status 0x80 + i. So the 20th entry is 011500000014 with status 0x93, the 10th has RSSI
        // 0x0a, and the 33rd has RSSI 0x21.
        for (int i = 0; i < n; i++)
            module.Table.Add(new WaveCellModule.Node { Address = "0115000000" + (i + 1).ToString("x2"), Rssi = (byte)(i + 1), Status = (byte)(0x80 + i) });
        return module.Table.Select(node => node.Address).ToArray();
    }

    [Fact]
    public void InitConnectAndCloseBindTheDefaultConfigurationAndReleaseThePort()
    {
        using (var s = new StandIn())
        {
            var cell = new WaveCell();
            Assert.True(cell.Init(9600, 8, 0, 1, 34052));
            // With no configuration given, Connect loads wavecell.xml, whose root element is
            // WaveCell.
            Assert.True(cell.Connect(s.Port, null));
            Assert.Equal("WaveCell", s.Port.doc.DocumentElement.Name);
            Assert.EndsWith("/wavecell.xml", s.Port.doc.BaseURI);
            // Closing the cell also closes the port it was connected to.
            cell.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void AddModuleRemoveModuleAndEraseNetworkTableChangeTheRelaysTable()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string error = null;
            // The first module has no path and is stored with an empty Path; the second's path is
            // two 6-byte addresses written one after the other.
            Assert.True(cell.AddModule(Cell, "011500000011", "0a01", null, "013a00000012", "0a02", Router + "011500000078", ref error), error);
            Assert.Equal(new[] { "011500000011 0a01 ", "013a00000012 0a02 " + Router + "011500000078" }, m.Table.Select(n => n.Address + " " + n.Id + " " + n.Path));
            Assert.True(cell.RemoveModule(Cell, "011500000011", null, ref error), error);
            Assert.Equal(new[] { "013a00000012" }, m.Table.Select(n => n.Address));
            Assert.True(cell.EraseNetworkTable(Cell, ref error), error);
            Assert.Empty(m.Table);
            Assert.Equal(0x15, m.Eeprom[2][0x14]);
        }
    }

    [Fact]
    public void SetAlarmRelayRouteRecordsThePathAndReturnsEachModulesStatus()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string[] modules = Hold(m, 20), status;
            string error = null, csv;
            // The statuses come back in table order as two hex digits, and every node now records
            // Router as its route.
            Assert.True(cell.SetAlarmRelayRoute(Cell, modules, Router, Enumerable.Repeat("01", 20).ToArray(), out status, ref error), error);
            Assert.Equal(m.Table.Select(n => n.Status.ToString("x2")), status);
            Assert.All(m.Table, n => Assert.Equal(Router, n.Route));
            Assert.True(cell.SetAlarmRelayRouteVB6(Cell, modules[19] + "," + Unknown, null, "01,02", out csv, ref error), error);
            // 93 is the status of modules[19] (0x80 + 19), and the unknown address gives ff; the
            // null route clears the route stored for modules[19].
            Assert.Equal("93,ff", csv);
            Assert.Equal("", m.Table[19].Route);
        }
    }

    [Fact]
    public void ReadRSSIReturnsTheRSSIOfEachModule()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string[] modules = Hold(m, 33), rssi = null;
            string error, csv = null;
            // An empty path is accepted, and the RSSI values come back in table order as two hex
            // digits.
            Assert.True(cell.ReadRSSI(Cell, modules, "", ref rssi, out error), error);
            Assert.Equal(m.Table.Select(n => n.Rssi.ToString("x2")), rssi);
            Assert.True(cell.ReadRSSIVB6(Cell, modules[9] + "," + modules[32] + "," + Unknown, Router, ref csv, out error), error);
            // modules[9] has RSSI 10 (0a) and modules[32] has 33 (21); the unknown address gives
            // 00 here, unlike the ff it gets for status.
            Assert.Equal("0a,21,00", csv);
        }
    }

    [Fact]
    public void GetFirmwareAndReadErrorTableDecodeTheirEepromRecords()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            m.Eeprom[0][0x1F3] = 0x01;
            m.Eeprom[0][0x1F4] = 0x23;
            // Fills the 37 error-table bytes from offset 0x100 with the values 1 to 37.
            for (int i = 0; i < 37; i++)
                m.Eeprom[0][0x100 + i] = (byte)(i + 1);
            string error = null, firmware = null, csv;
            string[] counters;
            Assert.True(cell.GetFirmware(Cell, ref firmware, ref error), error);
            // The two bytes at 0x1F3 form 0x0123, which reads in decimal as 291.
            Assert.Equal("291", firmware);
            Assert.True(cell.ReadErrorTable(Cell, out counters, ref error), error);
            Assert.True(cell.ReadErrorTableVB6(Cell, out csv, ref error), error);
            Assert.Equal(string.Join(",", counters), csv);
            // The counters mix one-byte and two-byte big-endian values, written in decimal, with
            // one-byte values padded to two digits. For example, bytes 17 and 18 give 17 × 256 +
            // 18 = 4370, and the 37 bytes make 29 counters.
            Assert.Equal("01,02,03,04,05,06,07,08,09,10,11,12,13,14,15,16,4370,4884,21,22,23,24,6426,6940,7454,7968,33,8739,9253", csv);
        }
    }

    [Fact]
    public void WriteE2PROMThenReadE2PROMGivesTheBytesBack()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string error = null, data = "A1B2C3D4", read = null;
            Assert.True(cell.WriteE2PROM(Cell, 4, "0FF0", 4, ref data, ref error), error);
            // E2PROMs are numbered from 1, so number 4 is Eeprom[3], and the hex address 0FF0 is
            // the byte offset within it.
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, m.Eeprom[3].Skip(0xFF0).Take(4));
            Assert.True(cell.ReadE2PROM(Cell, 4, "0FF0", 4, ref read, ref error), error);
            // The bytes read back come as lowercase hex, though they were written in upper case.
            Assert.Equal("a1b2c3d4", read);
        }
    }

    [Fact]
    public void WriteParametersThenReadParametersGivesTheGsmSettingsBack()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string[] callers = Enumerable.Range(1, 8).Select(i => "33,06000000" + i.ToString("00")).ToArray(), read;
            string error = null, sim, pin, uplink, alert;
            Assert.True(cell.WriteParameters(Cell, "33,0612345678", "1234", ref callers, "010203040506070809", "44,7700900123", ref error), error);
            // The SIM number is stored from offset 0x0B of Eeprom[0].
            Assert.Equal(new byte[] { 0x0A, 0x33, 0x06, 0x12 }, m.Eeprom[0].Skip(0x0B).Take(4));
            Assert.True(cell.ReadParameters(Cell, out sim, out pin, out read, out uplink, out alert, ref error), error);
            Assert.Equal(new[] { "33,0612345678", "1234", "010203040506070809", "44,7700900123" }, new[] { sim, pin, uplink, alert });
            Assert.Equal(callers, read);
            string list = "0611;0622;0633;0644;0655;0666;0677;0688";
            Assert.True(cell.WriteParametersVB6(Cell, "0699", "4321", ref list, null, "49,0100", ref error), error);
            Assert.True(cell.ReadParametersVB6(Cell, out sim, out pin, out list, out uplink, out alert, ref error), error);
            // The VB6 calls take the SIM and the semicolon-separated callers without a country
            // code, and they read back with 33 added; the null uplink reads back as shown instead
            // of the earlier value.
            Assert.Equal(new[] { "33,0699", "4321", "404040404040404000", "49,0100" }, new[] { sim, pin, uplink, alert });
            Assert.Equal("33,0611;33,0622;33,0633;33,0644;33,0655;33,0666;33,0677;33,0688", list);
            // Null SIM, uplink and alert are accepted, and the callers still read back unchanged.
            Assert.True(cell.WriteParameters(Cell, null, "1234", ref callers, null, null, ref error), error);
            Assert.True(cell.ReadParameters(Cell, out sim, out pin, out read, out uplink, out alert, ref error), error);
            Assert.Equal(callers, read);
        }
    }

    [Fact]
    public void LinkTuningSetsRetriesCallIntervalAndLog()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            // A retry count of 5 and a call interval of 0 are refused, while 2 and 300 are
            // accepted.
            Assert.False(cell.SetNbRetry(5));
            Assert.False(cell.SetCallInterval(0));
            Assert.True(cell.SetNbRetry(2));
            Assert.True(cell.SetCallInterval(300));
            cell.SetLog(false);
            Assert.False(cell.GetLog());
            // Deleting any earlier log lets the check below show that nothing was logged while
            // logging was off.
            File.Delete("log.txt");
            // The module misses two answers; with two retries the read still succeeds, and it
            // takes at least 600 ms, two waits of the 300 set above.
            m.Missed = 2;
            string error = null, data = null;
            var watch = Stopwatch.StartNew();
            Assert.True(cell.ReadE2PROM(Cell, 1, "0000", 1, ref data, ref error), error);
            Assert.True(watch.ElapsedMilliseconds >= 600, watch.ElapsedMilliseconds.ToString());
            Assert.False(File.Exists("log.txt"));
            cell.SetLog(true);
            Assert.True(cell.ReadE2PROM(Cell, 1, "0000", 1, ref data, ref error), error);
            // With logging on, the exchange is written to log.txt in the working directory.
            Assert.Contains("<response", File.ReadAllText("log.txt"));
        }
    }

    [Fact]
    public void AMissedAnswerIsRetriedAndOnlyWhenEveryTryFailsIsItACommunicationError()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string[] modules = Hold(m, 1);
            string error = null, data = null;
            // One missed answer is retried, so the removal still succeeds.
            m.Missed = 1;
            Assert.True(cell.RemoveModule(Cell, modules[0], null, ref error), error);
            Assert.Empty(m.Table);
            m.Missed = 1;
            Assert.True(cell.ReadE2PROM(Cell, 1, "0000", 1, ref data, ref error), error);
            // A success after a retry leaves error null.
            Assert.Null(error);
            m.Missed = 2;
            // With the retry count left unset, two missed answers exhaust the tries, and the call
            // fails with communication error.
            Assert.False(cell.ReadE2PROM(Cell, 1, "0000", 1, ref data, ref error));
            Assert.Equal("communication error", error);
        }
    }

    [Fact]
    public void InvalidArgumentsAreRefusedWithTheirErrorText()
    {
        using (var s = new StandIn())
        {
            WaveCellModule m;
            var cell = Connect(s, out m);
            string error = null, data = "00";
            string[] callers = new string[7], status, rssi = null;
            // A 2-byte address is refused for its length, and a null one as undefined.
            Assert.False(cell.GetFirmware("0124", ref data, ref error));
            Assert.Equal("parameter 1 : unexpected length", error);
            Assert.False(cell.GetFirmware(null, ref data, ref error));
            Assert.Equal("parameter 1 is undefined", error);
            Assert.False(cell.ReadRSSI(Cell, new[] { "" }, null, ref rssi, out error));
            Assert.Equal("parameter 2 is null", error);
            Assert.False(cell.AddModule(Cell, "01150000001G", "0a01", null, null, null, null, ref error));
            Assert.Equal("parameter 2 : unvalid hexadecimal value", error);
            Assert.False(cell.ReadE2PROM(Cell, 5, "0000", 1, ref data, ref error));
            Assert.Equal("invalid E2PROM number", error);
            // The buffer holds one byte (00), but two are asked for.
            Assert.False(cell.WriteE2PROM(Cell, 1, "0000", 2, ref data, ref error));
            Assert.Equal("data buffer size is too small", error);
            // A 3-digit PIN is refused, and a null PIN below gives the same error.
            Assert.False(cell.WriteParameters(Cell, "0611", "123", ref callers, null, "0622", ref error));
            Assert.Equal("parameter 3 : invalid parameter length", error);
            // Seven callers are refused because the list must hold eight.
            Assert.False(cell.WriteParameters(Cell, "0611", "1234", ref callers, null, "0622", ref error));
            Assert.Equal("parameter 4 has an invalid array size", error);
            callers = Enumerable.Repeat("0611", 7).Concat(new[] { "33,06123456789012345" }).ToArray();
            // The eighth caller's number is too long, and the unchanged byte at 0x0B shows that
            // nothing was written.
            Assert.False(cell.WriteParameters(Cell, "0611", "1234", ref callers, null, "0622", ref error));
            Assert.Equal(0, m.Eeprom[0][0x0B]);
            Assert.False(cell.WriteParameters(Cell, "0611", null, ref callers, null, "0622", ref error));
            Assert.Equal("parameter 3 : invalid parameter length", error);
            // A route of 2 bytes instead of 6 is refused.
            Assert.False(cell.SetAlarmRelayRoute(Cell, new[] { Router }, "0115", new[] { "01" }, out status, ref error));
            Assert.Equal("parameter 3 length is invalid", error);
        }
    }
}
