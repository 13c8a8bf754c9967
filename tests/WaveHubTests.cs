/*
 * Runs the WaveHub driver against a StandIn port whose simulated WaveHubModule keeps a sensor
 * table, a clock, parameters keyed by byte offset, a friendly name and alarm status. Most tests
 * pass one ref draft string through several calls: it carries the request XML into a Set and comes
 * back holding the reply XML from a Get. Tests then check both the returned XML and the module's
 * stored state. Other tests cover the generic Set/Get calls that take an XmlElement, alarm
 * delivery through the port's Alarm event, multi-block table reads, short replies and refused
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveHubTests
{

    /// <summary>
    /// Builds the date text that replies use, so each test can state an expected date inline.
    /// </summary>
    static string Date(int y, int mo, int d, int h, int mi)
    {
        return new DateTime(y, mo, d, h, mi, 0).ToString("dd/MM/yyyy HH:mm");
    }

    /// <summary>
    /// Builds an AddSensor request with one Sensor per ID. Each address is "0123" followed by the
    /// ID in eight lowercase hex digits: for example, 310 becomes 0x136 and so "012300000136".
    /// Every sensor gets group number 5, and an empty Rep1 unless a repeater address is passed in.
    /// </summary>
    static string AddSensors(IEnumerable<int> ids, string rep1 = "")
    {
        return "<AddSensor>" + string.Concat(ids.Select(id => "<Sensor ID=\"" + id + "\" Address=\"0123"
            + id.ToString("x8") + "\" GroupNumber=\"5\" Rep1=\"" + rep1 + "\"/>")) + "</AddSensor>";
    }

    [Fact]
    public void ConnectLoadsWavehubXmlInitStoresAndCloseClosesThePort()
    {
        // The StandIn is created without a configuration file, so connecting with null has to
        // locate the hub's default configuration itself.
        using (var s = new StandIn())
        {
            var module = s.Modem.Add(new WaveHubModule());
            module.Table[0] = new WaveHubModule.Sensor { Id = 1 };
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            Assert.True(hub.Init(19200, 8, 0, 1, 0x8504));
            string draft = null, error = null;
            Assert.True(hub.GetNbSensor(module.Address, null, ref draft, ref error), error);
            Assert.Equal("1", StandIn.Xml(draft).GetAttribute("NbSensor"));
            hub.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void ClockRssiFirmwareAndFriendlyName()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            // 0xC4 read as a signed byte is -60, which is the RSSI the driver reports.
            module.Rssi = 0xC4;
            module.Version = new byte[] { 0x01, 0x23 };
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string a = module.Address, draft = "<SetDate Date=\"2025-01-02 03:04\"/>", error = null;
            Assert.True(hub.SetDate(a, null, ref draft, ref error), error);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 0), module.Clock);
            Assert.True(hub.GetDate(a, null, ref draft, ref error), error);
            XmlElement date = StandIn.Xml(draft);
            Assert.Equal(Date(2025, 1, 2, 3, 4), date.GetAttribute("Date"));
            Assert.Equal("Thursday", date.GetAttribute("DayOfWeek"));
            // DayNumber is 4 for the same Thursday that DayOfWeek names.
            Assert.Equal("4", date.GetAttribute("DayNumber"));
            draft = "<SetDate Date=\"07/03/2025 03:04\"/>";                   // the form GetDate gives
            Assert.True(hub.SetDate(a, null, ref draft, ref error), error);
            Assert.Equal(new DateTime(2025, 3, 7, 3, 4, 0), module.Clock);
            Assert.True(hub.GetRSSI(a, null, ref draft, ref error), error);
            Assert.Equal("-60", StandIn.Xml(draft).GetAttribute("RSSI"));
            Assert.True(hub.GetFirmware(a, null, ref draft, ref error), error);
            Assert.Equal("0123", StandIn.Xml(draft).GetAttribute("Firmware"));
            draft = "<FriendlyName FriendlyName=\"Boiler room\"/>";
            Assert.True(hub.SetFriendlyName(a, null, ref draft, ref error), error);
            Assert.True(hub.GetFriendlyName(a, null, ref draft, ref error), error);
            // The friendly name is stored and returned as 32 characters, with spaces padding out
            // the unused part.
            Assert.Equal("Boiler room".PadRight(32), StandIn.Xml(draft).GetAttribute("FriendlyName"));
        }
    }

    [Fact]
    public void SensorTableAddListCountRemoveAndReset()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            // One 26 frame carries at most 8 sensors (251 data bytes per modem frame): 11 in two calls.
            string a = module.Address, draft = AddSensors(Enumerable.Range(300, 8)), error = null;
            Assert.True(hub.SetAddSensor(a, null, ref draft, ref error), error);
            // These three sensors are added with a repeater. The table then reports RepeaterCount
            // 1 and an all-zero Rep2 for them.
            draft = AddSensors(Enumerable.Range(308, 3), "011500000001");
            Assert.True(hub.SetAddSensor(a, null, ref draft, ref error), error);
            Assert.True(hub.GetSensorBase(a, null, ref draft, ref error), error);
            XmlElement table = StandIn.Xml(draft);
            Assert.Equal("11", table.GetAttribute("NbSensor"));
            Assert.Equal(Enumerable.Range(300, 11).Select(i => i.ToString()), table.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("ID")));
            XmlElement last = (XmlElement)table.LastChild;
            Assert.Equal("012300000136", last.GetAttribute("Address"));
            Assert.Equal("5", last.GetAttribute("GroupNumber"));
            Assert.Equal("1", last.GetAttribute("RepeaterCount"));
            Assert.Equal("011500000001", last.GetAttribute("Rep1"));
            Assert.Equal("000000000000", last.GetAttribute("Rep2"));
            Assert.True(hub.GetNbSensor(a, null, ref draft, ref error), error);
            Assert.Equal("11", StandIn.Xml(draft).GetAttribute("NbSensor"));
            // A sensor without an ID is rejected by the XmlElement overload. Instead of an error
            // string, it writes the reason into an Error attribute on the offending Sensor
            // element.
            XmlElement noId = StandIn.Xml("<AddSensor><Sensor Address=\"012300000999\" GroupNumber=\"5\"/></AddSensor>");
            Assert.False(hub.SetAddSensor(a, null, ref noId));
            Assert.Equal(WaveHub.ErrorEnum.XML_ParamUndefined + ", ID", ((XmlElement)noId.FirstChild).GetAttribute("Error"));
            draft = "<RemoveSensor ID0=\"300\" ID1=\"305\"/>";
            Assert.True(hub.SetRemoveSensor(a, null, ref draft, ref error), error);
            // Removing IDs 300 and 305 leaves the other sensors in their original order.
            Assert.Equal(new[] { 301, 302, 303, 304, 306, 307, 308, 309, 310 }, module.Sensors.Select(x => (int)x.Id));
            // Resetting the sensor base needs no input, so an empty draft is passed.
            draft = "";
            Assert.True(hub.SetResetSensorBase(a, null, ref draft, ref error), error);
            Assert.True(hub.GetNbSensor(a, null, ref draft, ref error), error);
            Assert.Equal("0", StandIn.Xml(draft).GetAttribute("NbSensor"));
        }
    }

    [Fact]
    public void SensorDataRefreshedAndReadWholeOrById()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            // Three setups give three outcomes. Sensor 300 has a fresh reading, so after the
            // refresh it reports DataStatus 0, a true LastRadioExchange, and the module clock as
            // its update date. Sensor 301 holds only older data with its own date, and reports
            // status 2. Sensor 302 has nothing, and reports status 3 with empty Data and an empty
            // date.
            module.Table[0] = new WaveHubModule.Sensor { Id = 300, Reading = new byte[] { 1, 2, 3 } };
            module.Table[1] = new WaveHubModule.Sensor { Id = 301, Data = new byte[] { 0x0A }, Updated = new DateTime(2024, 12, 31, 23, 0, 0) };
            module.Table[2] = new WaveHubModule.Sensor { Id = 302 };
            module.Clock = new DateTime(2025, 1, 2, 3, 4, 0);
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string a = module.Address, draft = null, error = null;
            Assert.True(hub.GetDataRefresh(a, null, ref draft, ref error), error);
            Assert.True(hub.GetSensorData(a, null, ref draft, ref error), error);
            XmlElement data = StandIn.Xml(draft);
            Assert.Equal("3", data.GetAttribute("NbSensor"));
            XmlElement[] sensors = data.ChildNodes.Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "0", "2", "3" }, sensors.Select(e => e.GetAttribute("DataStatus")));
            Assert.Equal(new[] { "True", "False", "False" }, sensors.Select(e => e.GetAttribute("LastRadioExchange")));
            // Data is written as lowercase hex, two digits per byte.
            Assert.Equal(new[] { "010203", "0a", "" }, sensors.Select(e => e.GetAttribute("Data")));
            Assert.Equal(new[] { Date(2025, 1, 2, 3, 4), Date(2024, 12, 31, 23, 0), "" }, sensors.Select(e => e.GetAttribute("DataUpdateDate")));
            // A reading now given to sensor 302 becomes visible only after a refresh by ID. The
            // specific-list read then returns just that sensor.
            module.Table[2].Reading = new byte[] { 7 };
            draft = "<DataRefreshById ID0=\"302\"/>";
            Assert.True(hub.GetDataRefreshById(a, null, ref draft, ref error), error);
            draft = "<SpecificSensorList ID0=\"302\"/>";
            Assert.True(hub.GetSpecificSensorList(a, null, ref draft, ref error), error);
            XmlElement one = (XmlElement)StandIn.Xml(draft).FirstChild;
            Assert.Equal("302", one.GetAttribute("ID"));
            Assert.Equal("07", one.GetAttribute("Data"));
        }
    }

    [Fact]
    public void PeriodicDataSetThenGet()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string a = module.Address, draft = "<PeriodicData PeriodicData=\"0a0b0c\"/>", error = null;
            Assert.True(hub.SetPeriodicData(a, null, ref draft, ref error), error);
            draft = null;
            Assert.True(hub.GetPeriodicData(a, null, ref draft, ref error), error);
            // DataSize counts bytes: the six hex digits "0a0b0c" are three bytes.
            Assert.Equal("3", StandIn.Xml(draft).GetAttribute("DataSize"));
            Assert.Equal("0a0b0c", StandIn.Xml(draft).GetAttribute("PeriodicData"));
        }
    }

    [Fact]
    public void ConfigurationSchedulerReadsBack()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string a = module.Address, error = null, scheduler = "<Scheduler Scheduler=\"720\"/>";
            Assert.True(hub.SetScheduler(a, null, ref scheduler, ref error), error);
            // 720 is 0x02D0, stored at parameter 0x04 with the high byte first.
            Assert.Equal(new byte[] { 0x02, 0xD0 }, module.Parameters[0x04]);
            Assert.True(hub.GetScheduler(a, null, ref scheduler, ref error), error);
            Assert.Equal("720", StandIn.Xml(scheduler).GetAttribute("Scheduler"));
        }
    }

    [Fact]
    public void TestModeAndMaintenanceDateResets()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            module.Parameters[0x90] = RemoteModule.DateBytes(new DateTime(2024, 5, 6, 7, 8, 0));
            module.Parameters[0x91] = RemoteModule.DateBytes(new DateTime(2024, 5, 6, 7, 8, 0));
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            XmlElement draft = StandIn.Xml("<TestMode Mode=\"0a\" Address=\"011c00000099\"/>");
            // The generic Set takes a command name. The module must then hold the mode byte 0x0A
            // and the test address parsed from its hex text.
            Assert.True(hub.Set(module.Address, null, "SetTestMode", ref draft), draft.OuterXml);
            Assert.Equal(0x0A, module.TestMode);
            Assert.Equal("011c00000099", RemoteModule.Hex(module.TestAddress));
            draft = null;
            Assert.True(hub.Get(module.Address, null, "GetBatteryLifeDate", ref draft), draft.OuterXml);
            Assert.Equal(Date(2024, 5, 6, 7, 8), draft.GetAttribute("BatteryLifeDate"));
            string error = null;
            Assert.True(hub.ResetBatteryLifeDate(module.Address, null, ref error), error);
            Assert.True(hub.ResetSensorDefaultDate(module.Address, null, ref error), error);
            Assert.Equal(new byte[6], module.Parameters[0x90]);
            Assert.Equal(new byte[6], module.Parameters[0x91]);
        }
    }

    [Fact]
    public void SensorConnectAndDisconnectAlarmsReachWavePortAlarm()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            var got = new List<IRenvetraEvent>();
            // The handler may run on another thread while the test thread polls the count, so
            // every access to the list goes through a lock.
            s.Port.Alarm += (sender, e) => { lock (got) got.Add(e); };
            Thread.Sleep(300);
            // The first alarm carries the module's initial status, which is reported as "ff". The
            // second is pushed after Status is set to zero, so it is reported as "00".
            s.Modem.PushAlarm(module.Address);
            module.Status = 0x00;
            s.Modem.PushAlarm(module.Address);
            // Polls for up to 50 × 100 ms, about five seconds, until both alarms arrive, and stops
            // early once two are in.
            for (int i = 0; i < 50 && got.Count < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "ff", "00" }, got.Select(e => e.GetStatus()));
            Assert.All(got, e => Assert.Equal("AlarmWaveHub", e.GetSensor()));
            Assert.All(got, e => Assert.Equal(module.Address, e.GetAddress()));
        }
    }

    [Fact]
    public void SensorBaseBlocksOfDifferentSizesAreEachReadWithTheirOwnCount()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            for (int i = 0; i < 20; i++)
                module.Table[i] = new WaveHubModule.Sensor { Id = (ushort)(100 + i) };
            // Twenty sensors with slot 9 left empty. The read must return the other nineteen IDs
            // in order, with 109 missing.
            module.Table[9] = null;
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string draft = null, error = null;
            Assert.True(hub.GetSensorBase(module.Address, null, ref draft, ref error), error);
            Assert.Equal(Enumerable.Range(100, 20).Where(i => i != 109).Select(i => i.ToString()),
                StandIn.Xml(draft).ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("ID")));
        }
    }

    [Fact]
    public void ALastBlockOfOneRecordWithoutDataIsRead()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            module.Table[0] = new WaveHubModule.Sensor { Id = 300 };
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string draft = null, error = null;
            Assert.True(hub.GetSensorData(module.Address, null, ref draft, ref error), error);
            // When no refresh has been done, a single sensor without data reports DataStatus "1".
            // This differs from the "3" seen after a refresh in
            // SensorDataRefreshedAndReadWholeOrById.
            Assert.Equal("1", ((XmlElement)StandIn.Xml(draft).FirstChild).GetAttribute("DataStatus"));
            draft = "<SpecificSensorList ID0=\"300\"/>";
            Assert.True(hub.GetSpecificSensorList(module.Address, null, ref draft, ref error), error);
            Assert.Equal("300", ((XmlElement)StandIn.Xml(draft).FirstChild).GetAttribute("ID"));
        }
    }

    [Fact]
    public void FriendlyNameBytesBelow10AreSentAsTwoDigits()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            // The tab character has the byte value 9. The module must store it unchanged among the
            // 32 ASCII bytes, with spaces padding the rest.
            string draft = "<FriendlyName FriendlyName=\"A&#9;B\"/>", error = null;
            Assert.True(hub.SetFriendlyName(module.Address, null, ref draft, ref error), error);
            Assert.Equal(Encoding.ASCII.GetBytes("A\tB".PadRight(32)), module.FriendlyName);
        }
    }

    [Fact]
    public void ShortFirmwareOrFriendlyNameReplyFailsWithItsReason()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            // A one-byte version fails with COM_InvalidBufferSize. A five-byte friendly name fails
            // differently, with COM_RadioError.
            module.Version = new byte[] { 0x01 };
            module.FriendlyName = Encoding.ASCII.GetBytes("short");
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string draft = null, error = null;
            Assert.False(hub.GetFirmware(module.Address, null, ref draft, ref error));
            Assert.Equal(WaveHub.ErrorEnum.COM_InvalidBufferSize, error);
            Assert.False(hub.GetFriendlyName(module.Address, null, ref draft, ref error));
            Assert.Equal(WaveHub.ErrorEnum.COM_RadioError, error);
        }
    }

    [Fact]
    public void FullTableAndUnknownIdAreRefused()
    {
        using (var s = new StandIn("wavehub.xml"))
        {
            var module = s.Modem.Add(new WaveHubModule());
            // Fills the table with 50 sensors. The module then refuses one more add, and it also
            // refuses removal of the ID 7 it doesn't hold. The driver reports both refusals as
            // COM_InvalidParamValue followed by "response".
            for (int i = 0; i < 50; i++)
                module.Table[i] = new WaveHubModule.Sensor { Id = (ushort)(100 + i) };
            var hub = new WaveHub();
            Assert.True(hub.Connect(s.Port, null));
            string draft = AddSensors(new[] { 7 }), error = null;
            Assert.False(hub.SetAddSensor(module.Address, null, ref draft, ref error));
            Assert.Equal(WaveHub.ErrorEnum.COM_InvalidParamValue + "response", error);
            draft = "<RemoveSensor ID0=\"7\"/>";
            Assert.False(hub.SetRemoveSensor(module.Address, null, ref draft, ref error));
            Assert.Equal(WaveHub.ErrorEnum.COM_InvalidParamValue + "response", error);
        }
    }
}
