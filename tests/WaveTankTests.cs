/*
 * Tests the WaveTank driver against a WaveTankModule on the StandIn modem, always at the one
 * address Address. Ok and Fails wrap StandIn.Ok and StandIn.Fails for that address, returning the
 * parsed answer or the error text, so each assertion reads as a call and its result. Levels travel
 * as 16-bit values where 0x1000 is 100 percent, so 0x0400, 0x0800 and 0x0C00 read as 25, 50 and
 * 75. Seed fills the datalog with the repeating pattern 0, 25, 50, 75, 100. Status and
 * operation-mode bytes are decoded bit by bit into True and False attributes.
 */
using System;
using System.Linq;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveTankTests
{
    const string Address = "013a00000001";

    /// <summary>
    /// Connects with a null configuration path, so the driver uses its default file.
    /// </summary>
    static WaveTank Connect(StandIn s)
    {
        var tank = new WaveTank();
        Assert.True(tank.Connect(s.Port, null));
        return tank;
    }

    /// <summary>StandIn.Ok and StandIn.Fails on this module's address.</summary>
    static XmlElement Ok(StandIn.Job call, string draft = null)
    {
        return StandIn.Ok(call, Address, draft);
    }

    static string Fails(StandIn.Job call, string draft = null)
    {
        return StandIn.Fails(call, Address, draft);
    }

    [Fact]
    public void ConnectUsesTheDefaultConfigurationBesideThePortsOrTheGivenOneAndCloseClosesThePort()
    {
        using (var s = new StandIn())
        {
            // Wake-up parameter 0x06 holds 0x0A, read back as 10.
            s.Modem.Add(new WaveTankModule(Address)).Parameters[0x06] = new byte[] { 0x0A };
            var tank = new WaveTank();
            Assert.True(tank.Init(19200, 8, 0, 1, 0x8504));
            Assert.True(tank.Connect(s.Port, null));
            Assert.Equal("10", Ok(tank.GetWakeUp).GetAttribute("WakeUp"));
            // Another driver connects to the same port in between. The tank then reconnects with
            // an explicit path and still reads the wake-up value.
            Assert.True(new WaveTalk().Connect(s.Port, null));
            Assert.True(tank.Connect(s.Port, StandIn.OutputFile("WaveTank.xml")));
            Assert.Equal("10", Ok(tank.GetWakeUp).GetAttribute("WakeUp"));
            tank.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void GetRssiFirmwareAndDate()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // RSSI 0x3C reads 60 and the version bytes read as lowercase hex 012a. The date drops
            // seconds and names Thursday as day 4.
            m.Rssi = 0x3C;
            m.Version = new byte[] { 0x01, 0x2A };
            m.Clock = new DateTime(2024, 3, 7, 14, 5, 0);
            var tank = Connect(s);
            Assert.Equal("60", Ok(tank.GetRSSI).GetAttribute("RSSI"));
            Assert.Equal("012a", Ok(tank.GetFirmware).GetAttribute("Firmware"));
            XmlElement date = Ok(tank.GetDate);
            Assert.Equal("07/03/2024 14:05", date.GetAttribute("Date"));
            Assert.Equal("Thursday", date.GetAttribute("DayOfWeek"));
            Assert.Equal("4", date.GetAttribute("DayNumber"));
        }
    }

    [Fact]
    public void GetValueGivesLevelStatusAndOperationModeBits()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // 0x0800 is half of 0x1000, read as 50.
            m.Level = 0x0800;
            // Operation modes 0x05 set bits 0 and 2, DatalogActive and LowSensorActive;
            // HighSensorActive (bit 1) stays False.
            m.Parameters[0x01] = new byte[] { 0x05 };
            // Status 0x02 sets bit 1, HighLevelDetected; LowBattery (bit 0) is False.
            m.Parameters[0x20] = new byte[] { 0x02 };
            XmlElement value = Ok(Connect(s).GetValue);
            Assert.Equal("50", value.GetAttribute("Value"));
            Assert.Equal("False", value["Status"].GetAttribute("LowBattery"));
            Assert.Equal("True", value["Status"].GetAttribute("HighLevelDetected"));
            Assert.Equal("True", value["OpMode"].GetAttribute("DatalogActive"));
            Assert.Equal("False", value["OpMode"].GetAttribute("HighSensorActive"));
            Assert.Equal("True", value["OpMode"].GetAttribute("LowSensorActive"));
        }
    }

    static void Seed(WaveTankModule m, int records)
    {
        // Record i holds (i % 5) × 0x400, so the records cycle 0, 25, 50, 75, 100 percent.
        // DatalogDate stamps the log as a whole.
        m.Datalog.AddRange(Enumerable.Range(0, records).Select(i => (ushort)(i % 5 * 0x400)));
        m.DatalogDate = new DateTime(2024, 3, 7, 14, 0, 0);
    }

    [Fact]
    public void GetDatalogGivesTheLast48RecordsAndGetDatalogCountTheirNumber()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // With 50 records, GetDatalog returns the last 48, records 2 to 49, oldest first.
            // Value0 is record 2 = 50, Value46 record 48 = 75, and Value47 record 49 = 100.
            Seed(m, 50);
            // Status bit 0 is LowBattery; with no operation-mode byte set, DatalogActive reads
            // False.
            m.Parameters[0x20] = new byte[] { 0x01 };
            var tank = Connect(s);
            XmlElement log = Ok(tank.GetDatalog);
            Assert.Equal("50", log.GetAttribute("Value0"));
            Assert.Equal("75", log.GetAttribute("Value46"));
            Assert.Equal("100", log.GetAttribute("Value47"));
            Assert.Equal("07/03/2024 14:00", log.GetAttribute("Date"));
            Assert.Equal("True", log["Status"].GetAttribute("LowBattery"));
            Assert.Equal("False", log["OpMode"].GetAttribute("DatalogActive"));
            Assert.Equal("50", Ok(tank.GetDatalogCount).GetAttribute("DatalogCount"));
        }
    }

    [Fact]
    public void GetExtendedDatalogReadsARangeOverTwoFrames()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // With 100 records, age a is record 99 − a.
            Seed(m, 100);
            var tank = Connect(s);
            // Start is the youngest age and NbRecord counts older, so this covers ages 10 to 79,
            // answered oldest first with First 79 and Last 10. The first 64 values come as Value
            // elements and the remaining 6 as Temp elements carrying an Index.
            XmlElement log = Ok(tank.GetExtendedDatalog, "<ExtendedDatalog NbRecord=\"70\" Start=\"10\"/>");
            Assert.Equal("", log.GetAttribute("Error"));
            Assert.Equal("07/03/2024 14:00", log.GetAttribute("Date"));
            Assert.Equal("79", log.GetAttribute("First"));
            Assert.Equal("10", log.GetAttribute("Last"));
            var values = log.SelectNodes("Value").Cast<XmlElement>().ToList();
            var later = log.SelectNodes("Temp").Cast<XmlElement>().ToList();
            Assert.Equal(64, values.Count);
            Assert.Equal(6, later.Count);
            Assert.Equal("0", values[0].InnerText);                    // age 79 = record 20
            Assert.Equal("25", values[1].InnerText);
            // Temp indices continue the Value count, so the sixth Temp is overall index 69, the
            // 70th value.
            Assert.Equal("69", later[5].GetAttribute("Index"));
            Assert.Equal("100", later[5].InnerText);                   // age 10 = record 89
            m.LastFragmentCut = 2;                                     // second frame one value short
            // One short final frame makes the whole call fail with the buffer-size text.
            Assert.Equal("invalid buffer size :  response", Fails(tank.GetExtendedDatalog, "<ExtendedDatalog NbRecord=\"70\" Start=\"10\"/>"));
        }
    }

    [Fact]
    public void GetLevelOverflowGivesFiveHighAndFiveLowEvents()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // One high and one low overflow are stored, yet each list is answered as five entries.
            m.Highs.Add(new WaveTankModule.Overflow { Sensor = 1, Date = new DateTime(2024, 3, 5, 10, 30, 0), Duration = 90, Level = 0x0C00 });
            m.Lows.Add(new WaveTankModule.Overflow { Sensor = 2, Date = new DateTime(2024, 3, 6, 8, 0, 0), Duration = 300, Level = 0x0400 });
            XmlElement events = Ok(Connect(s).GetLevelOverflow);
            // The first high entry decodes sensor, date, duration and level 0x0C00 = 75.
            var high = (XmlElement)events["Highs"].FirstChild;
            Assert.Equal("1", high.GetAttribute("Sensor"));
            Assert.Equal("05/03/2024 10:30", high.GetAttribute("Date"));
            Assert.Equal("True", high.GetAttribute("Validity"));
            Assert.Equal("90", high.GetAttribute("Duration"));
            Assert.Equal("75", high.GetAttribute("Value"));
            // Unused entries have the date text invalid and Validity False.
            Assert.Equal("invalid", ((XmlElement)events["Highs"].ChildNodes[1]).GetAttribute("Date"));
            Assert.Equal("False", ((XmlElement)events["Highs"].ChildNodes[4]).GetAttribute("Validity"));
            var low = (XmlElement)events["Lows"].FirstChild;
            Assert.Equal(5, events["Lows"].ChildNodes.Count);
            Assert.Equal("300", low.GetAttribute("Duration"));
            Assert.Equal("25", low.GetAttribute("Value"));
        }
    }

    [Fact]
    public void ParameterGettersReadTheModulesConfiguration()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // Four bytes 00 01 00 00, read high byte first, give 65536.
            m.Parameters[0x0A] = new byte[] { 0x00, 0x01, 0x00, 0x00 };
            // Status 0x0C sets bits 2 and 3, LowLevelDetected and SensorDefault; HighLevelDetected
            // (bit 1) is False.
            m.Parameters[0x20] = new byte[] { 0x0C };
            // The battery-life date bytes come back as dd/MM/yyyy HH:mm with their day name.
            m.Parameters[0x90] = RemoteModule.DateBytes(new DateTime(2023, 6, 1, 9, 0, 0));
            var tank = Connect(s);
            Assert.Equal("65536", Ok(tank.GetBatteryLifeCounter).GetAttribute("BatteryLifeCounter"));
            XmlElement status = Ok(tank.GetStatus);
            Assert.Equal("False", status.GetAttribute("HighLevelDetected"));
            Assert.Equal("True", status.GetAttribute("LowLevelDetected"));
            Assert.Equal("True", status.GetAttribute("SensorDefault"));
            XmlElement battery = Ok(tank.GetBatteryLifeDate);
            Assert.Equal("01/06/2023 09:00", battery.GetAttribute("BatteryLifeDate"));
            Assert.Equal("Thursday", battery.GetAttribute("BatteryLifeDate_DayOfWeek"));
        }
    }

    [Fact]
    public void SettersWriteTheConfigurationAndGettersReadItBack()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            var tank = Connect(s);
            // SetDate accepts both yyyy-MM-dd HH:mm and the dd/MM/yyyy HH:mm form that GetDate
            // answers with.
            Ok(tank.SetDate, "<Date Date=\"2025-01-02 03:04\"/>");
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 0), m.Clock);
            Assert.Equal("02/01/2025 03:04", Ok(tank.GetDate).GetAttribute("Date"));
            Ok(tank.SetDate, "<Date Date=\"07/03/2025 03:04\"/>");   // the form GetDate gives
            Assert.Equal(new DateTime(2025, 3, 7, 3, 4, 0), m.Clock);
            // Levels are percents: 75 is stored as 0x0C00 at offset 0x07, high byte first.
            Ok(tank.SetHighLevelSensor, "<HighLevelSensor HighLevelSensor=\"75\"/>");
            Ok(tank.SetLowLevelSensor, "<LowLevelSensor LowLevelSensor=\"25\"/>");
            Assert.Equal(new byte[] { 0x0C, 0x00 }, m.Parameters[0x07]);
            Assert.Equal("75", Ok(tank.GetHighLevelSensor).GetAttribute("HighLevelSensor"));
            Assert.Equal("25", Ok(tank.GetLowLevelSensor).GetAttribute("LowLevelSensor"));
            // Unit sits in the low two bits and Coef above them: 5 << 2 | 2 = 0x16.
            Ok(tank.SetDatalogPeriod, "<DatalogPeriod Unit=\"2\" Coef=\"5\"/>");
            Assert.Equal(new byte[] { 0x16 }, m.Parameters[0x02]);
            XmlElement period = Ok(tank.GetDatalogPeriod);
            Assert.Equal("2", period.GetAttribute("Unit"));
            Assert.Equal("5", period.GetAttribute("Coef"));
            // 2049 needs more than one byte and still round-trips.
            Ok(tank.SetMonthlyDatalog, "<MonthlyDatalog MonthlyDatalog=\"2049\"/>");
            Assert.Equal("2049", Ok(tank.GetMonthlyDatalog).GetAttribute("MonthlyDatalog"));
            // DatalogActive, LowSensorActive and AlarmActive give bits 0, 2 and 3: 1 + 4 + 8 =
            // 0x0D.
            Ok(tank.SetOperationModes, "<OperationModes DatalogActive=\"True\" HighSensorActive=\"False\" LowSensorActive=\"True\" AlarmActive=\"True\"/>");
            Assert.Equal(new byte[] { 0x0D }, m.Parameters[0x01]);
            Assert.Equal("True", Ok(tank.GetOperationModes).GetAttribute("AlarmActive"));
        }
    }

    [Fact]
    public void ResetBatteryLifeDateAndSensorDefaultDateClearThem()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            // Both dates hold real values first, so the reset has something to clear.
            m.Parameters[0x90] = RemoteModule.DateBytes(new DateTime(2023, 6, 1, 9, 0, 0));
            m.Parameters[0x91] = RemoteModule.DateBytes(new DateTime(2024, 2, 29, 23, 59, 0));
            var tank = Connect(s);
            // error starts non-null and a successful reset sets it to null; both resets write six
            // zero bytes.
            string error = "old";
            Assert.True(tank.ResetBatteryLifeDate(Address, null, ref error), error);
            Assert.True(tank.ResetSensorDefaultDate(Address, null, ref error), error);
            Assert.Null(error);
            Assert.Equal(new byte[6], m.Parameters[0x90]);
            Assert.Equal(new byte[6], m.Parameters[0x91]);
        }
    }

    [Fact]
    public void SetterDraftsMissingOrOutOfRangeValuesEndInAnErrorAndWriteNothing()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            var tank = Connect(s);
            // A missing Coef and a Coef of 64 fail the same way, so Coef must be present and fit
            // its six bits, 0 to 63.
            Assert.Equal("invalid parameter in the XML configuration file : Coef", Fails(tank.SetDatalogPeriod, "<DatalogPeriod Unit=\"1\"/>"));
            Assert.Equal("invalid parameter in the XML configuration file : Coef", Fails(tank.SetDatalogPeriod, "<DatalogPeriod Unit=\"1\" Coef=\"64\"/>"));
            // Percent levels above 100 are refused.
            Assert.Equal("invalid parameter in the XML configuration file : HighLevelSensor", Fails(tank.SetHighLevelSensor, "<HighLevelSensor HighLevelSensor=\"101\"/>"));
            // A draft holding only DatalogActive is refused with the draft element text.
            Assert.Equal("invalid parameter value : draft element", Fails(tank.SetOperationModes, "<OperationModes DatalogActive=\"True\"/>"));
            // Unterminated XML fails with a parse error.
            Assert.Contains("parse error", Fails(tank.SetGroupNumber, "<GroupNumber GroupNumber=\"1\""));
            // None of the failed setters wrote any parameter.
            Assert.Empty(m.Parameters);
        }
    }

    [Fact]
    public void GetTypeReturnsTrueWithTheRawReplyAndFirmwareOfTheWrongLengthGivesItsReason()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            m.Rssi = 0x3C;
            m.Version = new byte[] { 0x01, 0x02, 0x03 };
            var tank = Connect(s);
            XmlElement type = null;
            // Get with the Type id returns true and puts the raw remote-type reply in the Type
            // attribute as hex; the draft starts null and is created by Get.
            Assert.True(tank.Get(Address, null, "Type", ref type), type.GetAttribute("Error"));
            Assert.Equal("a03a3c0a01", type.GetAttribute("Type"));
            // A three-byte version is not the size GetFirmware takes, so it fails with the
            // buffer-size text and an empty detail.
            Assert.Equal("invalid buffer size : ", Fails(tank.GetFirmware));
        }
    }

    [Fact]
    public void DatalogsWithoutRecordsOrDateFailWithAReason()
    {
        using (var s = new StandIn("WaveTank.xml"))
        {
            var m = s.Modem.Add(new WaveTankModule(Address));
            var tank = Connect(s);
            // With no DatalogDate set, GetDatalog fails naming Date.
            Assert.Equal("invalid parameter in the XML configuration file : Date", Fails(tank.GetDatalog));
            Seed(m, 10);
            // With 10 records the ages run 0 to 9, so Start 10 is refused.
            Assert.Equal("invalid parameter value : faulty response", Fails(tank.GetExtendedDatalog, "<ExtendedDatalog NbRecord=\"5\" Start=\"10\"/>"));
            // NbRecord 20 from age 5 is cut to the five ages 5 to 9, with First 9. All of them
            // come as Value elements and none as Temp.
            XmlElement log = Ok(tank.GetExtendedDatalog, "<ExtendedDatalog NbRecord=\"20\" Start=\"5\"/>");
            Assert.Equal("9", log.GetAttribute("First"));
            Assert.Equal(5, log.SelectNodes("Value").Count);
            Assert.Empty(log.SelectNodes("Temp").Cast<XmlNode>());
        }
    }
}
