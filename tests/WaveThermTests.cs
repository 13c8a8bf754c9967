/*
 * Tests the WaveTherm driver against a simulated modem from StandIn. Each test adds remote modules
 * to the modem, fills their probes, logs or register table, connects a WaveTherm to the simulated
 * port, and then calls one driver operation through the Ok or Fails helpers. The tests check the
 * XML element that comes back, the error text, or the bytes the driver wrote into the module. The
 * modules are always set up before Connect, and every driver call takes the module's Address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;
using static StandIn;

public class WaveThermTests
{
    static WaveTherm Connect(StandIn s)
    {
        var therm = new WaveTherm();
        Assert.True(therm.Connect(s.Port, null));
        return therm;
    }

    /// <summary>
    /// SelectSingleNode returns null when the path matches nothing, so reading Value then throws.
    /// Use this helper only for nodes that must exist. Absence is checked with SelectSingleNode
    /// directly.
    /// </summary>
    static string At(XmlElement e, string xpath)
    {
        return e.SelectSingleNode(xpath).Value;
    }

    /// <summary>Sets the draft's attributes, reads them back and compares.</summary>
    static void RoundTrip(Job set, Job get, string address, string draft)
    {
        // Writes the draft with the setter, then reads it back with the getter. GetAttribute
        // returns an empty string for a missing attribute, so any attribute the getter omits fails
        // the comparison.
        XmlElement sent = Ok(set, address, draft), back = Ok(get, address);
        foreach (XmlAttribute a in sent.Attributes)
            Assert.Equal(a.Value, back.GetAttribute(a.Name));
    }

    /// <summary>
    /// Formats with the thread's current culture, so the expected text matches the driver's output
    /// only when both format doubles the same way.
    /// </summary>
    static string T(double t)
    {
        return t.ToString();
    }

    [Fact]
    public void InitStoresSettingsConnectLoadsWaveThermXmlCloseClosesThePort()
    {
        using (var s = new StandIn())
        {
            var therm = new WaveTherm();
            // Init takes the serial settings and only its success is checked. The file name check
            // afterwards shows that Connect loaded WaveTherm.xml as the port's document.
            Assert.True(therm.Init(9600, 8, 0, 1, 34052));
            Assert.True(therm.Connect(s.Port, null));
            Assert.Equal("WaveTherm.xml", Path.GetFileName(new Uri(s.Port.doc.BaseURI).LocalPath));
            therm.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void GetTemperatureOfWaveThermAndThermeterWithAMissingProbe()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var th = s.Modem.Add(new ThermeterModule());
            wt.Probes[0] = new WaveThermModule.Probe { Temperature = 21.5 };
            th.Probes[0] = new WaveThermModule.Probe { Temperature = -2.25 };
            // Both module kinds get the same operation-mode byte, so any difference in their
            // replies comes from the module type alone.
            foreach (var m in new[] { wt, th })
                m.Put(WaveThermModule.OperationModes, 0x55);
            wt.Put(WaveThermModule.StatusByte, 0x81);
            th.Put(WaveThermModule.StatusByte, 0x83);
            var therm = Connect(s);

            XmlElement t = Ok(therm.GetTemperature, wt.Address);
            Assert.Equal(T(21.5), t.GetAttribute("Temp0"));
            // Only probe 0 is filled, so the second slot reports "No Sensor" instead of a number.
            Assert.Equal("No Sensor", t.GetAttribute("Temp1"));
            Assert.Equal("True", At(t, "Status/@ResetDetected"));
            Assert.Equal("2", At(t, "OperationModes/@DatalogMode"));
            Assert.Equal("False", At(t, "OperationModes/@LowLevelDetect"));

            t = Ok(therm.GetTemperature, th.Address);
            Assert.Equal(T(-2.25), t.GetAttribute("Temp0"));
            Assert.Equal("No Sensor", t.GetAttribute("Temp1"));
            // The Thermeter status has no SensorA attribute, even though it shares the WaveTherm
            // status register.
            Assert.Null(t.SelectSingleNode("Status/@SensorA"));
            Assert.Equal("True", At(t, "Status/@BatteryLife"));
            Assert.Equal("1", At(t, "OperationModes/@NbSensor"));
            Assert.Equal("2", At(t, "OperationModes/@DatalogMode"));
        }
    }

    [Fact]
    public void PTTemperatureWithAccuracyRestoresRadioParameter12AndResistorSensorReadsBothProbes()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var pt100 = s.Modem.Add(new PT100Module());
            var pt1000 = s.Modem.Add(new PT1000Module());
            pt100.Probes[0] = new WaveThermModule.Probe { Temperature = 21.25 };
            pt1000.Probes[0] = new WaveThermModule.Probe { Resistance = 1085.5 };
            pt1000.Probes[1] = new WaveThermModule.Probe { Resistance = 1000.25 };
            var therm = Connect(s);

            // PT modules need an Accuracy attribute in the draft, as the error test below shows.
            // The request also leaves radio parameter 12 at 0x14 when it finishes.
            XmlElement t = Ok(therm.GetTemperature, pt100.Address, "<Temperature Accuracy=\"2\"/>");
            Assert.Equal(T(21.25), t.GetAttribute("Temp0"));
            Assert.Equal("No Sensor", t.GetAttribute("Temp1"));
            Assert.Equal(new byte[] { 0x14 }, s.Modem.RadioParams[12]);

            // The PT1000 probes carry resistances rather than temperatures, and the two probes map
            // to ResistorA and ResistorB.
            XmlElement r = Ok(therm.GetResistorSensor, pt1000.Address);
            Assert.Equal(T(1085.5), r.GetAttribute("ResistorA"));
            Assert.Equal(T(1000.25), r.GetAttribute("ResistorB"));
        }
    }

    [Fact]
    public void RssiInternalRssiAndFirmwareOfWaveThermAndThermeter()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var th = s.Modem.Add(new ThermeterModule());
            wt.Rssi = 0x3C;
            wt.Version = new byte[] { 0x01, 0x23 };
            th.Put(0xA5, 0xB4);
            th.Put(0xA1, 0x17);
            var therm = Connect(s);

            // 0x3C is 60 and 0xB4 is 180. The WaveTherm RSSI comes from the module's Rssi
            // property, while the Thermeter internal RSSI is read from table byte 0xA5.
            Assert.Equal("60", Ok(therm.GetRSSI, wt.Address).GetAttribute("RSSI"));
            Assert.Equal("180", Ok(therm.GetInternalRSSI, th.Address).GetAttribute("InternalRSSI"));
            // Firmware is printed as four hex digits. The WaveTherm gives its two version bytes
            // 0x01 0x23 as "0123", and the Thermeter pads its single byte 0x17 at 0xA1 to "0017".
            Assert.Equal("0123", Ok(therm.GetFirmware, wt.Address).GetAttribute("Firmware"));
            Assert.Equal("0017", Ok(therm.GetFirmware, th.Address).GetAttribute("Firmware"));
        }
    }

    [Fact]
    public void SetDateThenGetDate()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var therm = Connect(s);

            // SetDate accepts a year-first form here. The module's Clock proves the value reached
            // the device.
            Ok(therm.SetDate, wt.Address, "<SetDate Date=\"2025-01-02 03:04\"/>");
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 0), wt.Clock);
            XmlElement d = Ok(therm.GetDate, wt.Address);
            // GetDate formats day first, as dd/MM/yyyy HH:mm. It also adds the weekday name and a
            // day number, with Thursday reported as 4.
            Assert.Equal("02/01/2025 03:04", d.GetAttribute("Date"));
            Assert.Equal("Thursday", d.GetAttribute("DayOfWeek"));
            Assert.Equal("4", d.GetAttribute("DayNumber"));
            // This form is read day first as well, so 07/03 gives day 7 of month 3.
            Ok(therm.SetDate, wt.Address, "<SetDate Date=\"07/03/2025 03:04\"/>");   // the form GetDate gives
            Assert.Equal(new DateTime(2025, 3, 7, 3, 4, 0), wt.Clock);
        }
    }

    [Fact]
    public void DatalogExtendedDatalogInPacketsOfFiftyLogLoopsAndCount()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var pt = s.Modem.Add(new PT100Module());
            for (int i = 0; i < 150; i++)
                wt.Log.Add(i / 4.0);
            pt.Log.Add(-3.5);
            wt.LogDate = pt.LogDate = new DateTime(2024, 5, 6, 7, 8, 0);
            // Fifty records per packet means a 120-record request needs three packets of 50, 50
            // and 20.
            wt.RecordsPerPacket = 50;
            wt.Put(0x0A, 0x03);
            pt.Put(WaveThermModule.MeasurePeriod, 22);
            var therm = Connect(s);

            XmlElement d = Ok(therm.GetDatalog, wt.Address);
            // Temp0 is the newest record, 149/4, and TempN is record 149-N. So Temp47 is 102/4.
            Assert.Equal(T(149 / 4.0), d.GetAttribute("Temp0"));
            Assert.Equal(T(102 / 4.0), d.GetAttribute("Temp47"));
            Assert.Equal("06/05/2024 07:08", d.GetAttribute("Date"));
            d = Ok(therm.GetDatalog, pt.Address);
            Assert.Equal(T(-3.5), d.GetAttribute("Temp0"));
            // The PT100 log holds a single value, so a slot this far back has no record and reads
            // "No Sensor".
            Assert.Equal("No Sensor", d.GetAttribute("Temp23"));
            // Table byte 22 in MeasurePeriod reads back as Coef 5. The round trip test below shows
            // that Unit 2 with Coef 5 writes that same byte.
            Assert.Equal("5", At(d, "period/@Coef"));

            XmlElement x = Ok(therm.GetExtendedDatalog, wt.Address, "<ExtendedDatalog NbRecord=\"120\" Start=\"10\"/>");
            XmlNodeList temps = x.SelectNodes("Temp");
            Assert.Equal(120, temps.Count);
            // Start 10 skips the ten newest records, so the first is 149-10 = 139. The list then
            // runs 120 records down to 20. Index 50 opens the second packet, which holds record
            // 89.
            Assert.Equal(T(139 / 4.0), temps[0].InnerText);
            Assert.Equal(T(89 / 4.0), temps[50].InnerText);
            Assert.Equal(T(20 / 4.0), temps[119].InnerText);
            Assert.Equal("139", x.GetAttribute("First"));
            Assert.Equal("20", x.GetAttribute("Last"));
            Assert.Equal("06/05/2024 07:08", x.GetAttribute("Date"));

            // The loop count comes from table byte 0x0A and is printed as two digits. The count
            // equals the number of log entries.
            Assert.Equal("03", Ok(therm.GetNumberLogLoops, wt.Address).GetAttribute("NumberLogLoops"));
            Assert.Equal("150", Ok(therm.GetDatalogCount, wt.Address).GetAttribute("DatalogCount"));

            pt.Log.AddRange(Enumerable.Repeat(1.5, 40));
            // Cutting two records from the last packet makes that reply shorter than asked for.
            // Both module kinds then fail with the buffer-size error plus the " response" suffix.
            wt.LastPacketCut = pt.LastPacketCut = 2;                   // last packet cut short
            Assert.Equal(WaveTherm.ErrorEnum.COM_InvalidBufferSize + " response", Fails(therm.GetExtendedDatalog, wt.Address, "<ExtendedDatalog NbRecord=\"120\" Start=\"10\"/>"));
            Assert.Equal(WaveTherm.ErrorEnum.COM_InvalidBufferSize + " response", Fails(therm.GetExtendedDatalog, pt.Address, "<ExtendedDatalog NbRecord=\"41\" Start=\"0\"/>"));
        }
    }

    [Fact]
    public void DatalogPeriodAndWeeklyDatalogSetAndReadBack()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var therm = Connect(s);

            RoundTrip(therm.SetDatalogPeriod, therm.GetDatalogPeriod, wt.Address, "<DatalogPeriod Unit=\"2\" Coef=\"5\"/>");
            // The setter stores Unit and Coef as the single MeasurePeriod byte 22.
            Assert.Equal(22, wt.Table[WaveThermModule.MeasurePeriod]);
            RoundTrip(therm.SetWeeklyDatalog, therm.GetWeeklyDatalog, wt.Address, "<WeeklyDatalog WeeklyDatalog=\"3\"/>");
        }
    }

    [Fact]
    public void ThresholdsInDegreesAndLevelOverflowPastAnEmptyRecord()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var pt = s.Modem.Add(new PT1000Module());
            var at = new DateTime(2024, 3, 4, 5, 6, 0);
            wt.Overflows.Add(new WaveThermModule.Overflow { High = true, Sensor = 1, Date = at, Duration = 90, Value = 31.5 });
            wt.Overflows.Add(new WaveThermModule.Overflow { High = false, Sensor = 2, Date = at.AddDays(1), Duration = 300, Value = -4.75 });
            var therm = Connect(s);

            RoundTrip(therm.SetHighLevelSensor, therm.GetHighLevelSensor, wt.Address, "<HighLevelSensor HighLevelSensor1=\"30.5\" HighLevelSensor2=\"-1.25\"/>");
            // Read as big-endian 16-bit words, the asserted bytes give 488 and -20, which is
            // sixteen times 30.5 and -1.25. The second threshold starts at 0x14, four bytes after
            // the first.
            Assert.Equal(new byte[] { 0x01, 0xE8, 0xFF, 0xEC }, new[] { wt.Table[0x10], wt.Table[0x11], wt.Table[0x14], wt.Table[0x15] });
            // The PT1000 accepts thresholds above the WaveTherm examples and still reads them back
            // unchanged.
            RoundTrip(therm.SetHighLevelSensor, therm.GetHighLevelSensor, pt.Address, "<HighLevelSensor HighLevelSensor1=\"85.5\" HighLevelSensor2=\"90.25\"/>");

            XmlElement o = Ok(therm.GetLevelOverflow, wt.Address);
            Assert.Equal("1", At(o, "Highs/Event[1]/@Sensor"));
            Assert.Equal("04/03/2024 05:06", At(o, "Highs/Event[1]/@Date"));
            Assert.Equal("90", At(o, "Highs/Event[1]/@Duration"));
            Assert.Equal(T(31.5), At(o, "Highs/Event[1]/@Value"));
            // Only one high and one low overflow exist. The slots after them come back as events
            // with Validity False, and the low list has at least five slots.
            Assert.Equal("False", At(o, "Highs/Event[2]/@Validity"));
            Assert.Equal("True", At(o, "Lows/Event[1]/@Validity"));
            Assert.Equal("300", At(o, "Lows/Event[1]/@Duration"));
            Assert.Equal(T(-4.75), At(o, "Lows/Event[1]/@Value"));
            Assert.Equal("False", At(o, "Lows/Event[5]/@Validity"));
        }
    }

    [Fact]
    public void ConfigurationDrivenParametersSetAndReadBack()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var pt = s.Modem.Add(new PT100Module());
            var therm = Connect(s);

            RoundTrip(therm.SetGroupNumber, therm.GetGroupNumber, wt.Address, "<GroupNumber GroupNumber=\"7\"/>");
            RoundTrip(therm.SetOperationModes, therm.GetOperationModes, wt.Address,
                "<OperationModes NbSensor=\"True\" DatalogMode=\"2\" WireCutDetect=\"True\" LowLevelDetect=\"False\" HighLevelDetect=\"True\"/>");
            // The OperationModes attributes pack into the same byte 0x55 that the temperature test
            // preloads.
            Assert.Equal(0x55, wt.Table[WaveThermModule.OperationModes]);
            RoundTrip(therm.SetPT100Parameters, therm.GetPT100Parameters, pt.Address, "<PT100Parameters PT100ParameterA=\"385\" PT100ParameterB=\"100\"/>");
        }
    }

    [Fact]
    public void ThermeterOperationModesStatusAndWakeUpThroughFixedFrames()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var th = s.Modem.Add(new ThermeterModule());
            // Preloads a run of table bytes that the Thermeter's fixed status and wake-up frames
            // read. The 30 and 40 among them surface later as Temp2 and, before SetWakeUp, Temp3.
            th.Put(0x02, 0x00, 0x01, 10, 20, 30, 40, 50, 0x1F, 0x41);
            var therm = Connect(s);

            // The Thermeter accepts 1/0 where the WaveTherm test uses True/False, and it ends at
            // the same byte 0x55.
            RoundTrip(therm.SetOperationModes, therm.GetOperationModes, th.Address,
                "<OperationModes NbSensor=\"1\" DatalogMode=\"2\" WireCutDetect=\"1\" LowLevelDetect=\"0\" HighLevelDetect=\"1\"/>");
            Assert.Equal(0x55, th.Table[WaveThermModule.OperationModes]);

            Ok(therm.SetStatus, th.Address, "<Status BatteryLife=\"True\" ResetDetected=\"False\"/>");
            // Setting BatteryLife True and ResetDetected False leaves the status byte at 0x01.
            Assert.Equal(0x01, th.Table[WaveThermModule.StatusByte]);
            XmlElement st = Ok(therm.GetStatus, th.Address);
            Assert.Equal("True", st.GetAttribute("BatteryLife"));
            Assert.Equal("False", st.GetAttribute("ResetDetected"));
            Assert.False(st.HasAttribute("SensorA"));

            Ok(therm.SetWakeUp, th.Address, "<WakeUp WakeUpPeriod=\"45\"/>");
            XmlElement w = Ok(therm.GetWakeUp, th.Address);
            Assert.Equal("30", w.GetAttribute("Temp2"));
            // SetWakeUp's period replaces the value shown as Temp3. The day flags come from the
            // same frame.
            Assert.Equal("45", w.GetAttribute("Temp3"));
            Assert.Equal("True", At(w, "Status/@BatteryLife"));
            Assert.Equal("True", At(w, "DaySliceTime/@Friday"));
            Assert.Equal("False", At(w, "DaySliceTime/@Saturday"));
            Assert.Equal("True", At(w, "DayPeriod/@Sunday"));
        }
    }

    [Fact]
    public void BatteryLifeCounterAndDateThenResetBatteryLifeDate()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            wt.Put(0x2A, 0x01, 0x02);
            wt.Put(0x90, RemoteModule.DateBytes(new DateTime(2023, 9, 8, 7, 6, 0)));
            var therm = Connect(s);

            // Bytes 0x01 0x02 at 0x2A are read big-endian, giving 1*256 + 2 = 258.
            Assert.Equal("258", Ok(therm.GetBatteryLifeCounter, wt.Address).GetAttribute("BatteryLifeCounter"));
            Assert.Equal("08/09/2023 07:06", Ok(therm.GetBatteryLifeDate, wt.Address).GetAttribute("BatteryLifeDate"));
            string error = null;
            // The error text is the assertion message, so a failure shows the driver's reason.
            Assert.True(therm.ResetBatteryLifeDate(wt.Address, null, ref error), error);
            // The reset is checked by the six date bytes at 0x90 all becoming 0xFF.
            Assert.All(wt.Table.Skip(0x90).Take(6), b => Assert.Equal(0xFF, b));
        }
    }

    [Fact]
    public void SetInitSensorListsTheProbesFound()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var pt = s.Modem.Add(new PT100Module());
            wt.Probes[0] = new WaveThermModule.Probe { Id = "28ff0011223344aa" };
            wt.Probes[1] = new WaveThermModule.Probe { Id = "28ff5566778899bb" };
            // This probe has no Id but still counts, so the PT100 reports one sensor.
            pt.Probes[1] = new WaveThermModule.Probe();
            var therm = Connect(s);

            XmlElement init = Ok(therm.SetInitSensor, wt.Address);
            Assert.Equal("2", init.GetAttribute("NbSensor"));
            Assert.Equal("28ff0011223344aa", init.GetAttribute("Sensor1"));
            Assert.Equal("28ff5566778899bb", init.GetAttribute("Sensor2"));
            Assert.Equal("1", Ok(therm.SetInitSensor, pt.Address).GetAttribute("NbSensor"));
        }
    }

    [Fact]
    public void WaveThermAndPTAlarmsReachWavePortAlarmWithTemperatureAndDate()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            var pt = s.Modem.Add(new PT100Module());
            var bare = s.Modem.Add(new WaveThermModule("011900000002"));
            var at = new DateTime(2024, 3, 4, 5, 6, 0);
            wt.Overflows.Add(new WaveThermModule.Overflow { High = true, Sensor = 1, Date = at, Duration = 90, Value = 31.5 });
            pt.Overflows.Add(new WaveThermModule.Overflow { High = false, Sensor = 2, Date = at, Duration = 5, Value = -20.25 });
            wt.Put(WaveThermModule.StatusByte, 0x08);
            var got = new List<IRenvetraEvent>();
            // The list is locked because the handler may run off the test thread while the test
            // polls Count.
            s.Port.Alarm += (sender, e) => { lock (got) got.Add(e); };
            Thread.Sleep(300);
            s.Modem.PushAlarm(wt.Address);
            s.Modem.PushAlarm(pt.Address);
            // This module's alarm stops at the date, so its time must come from its own Clock, as
            // the final assertion checks.
            s.Modem.PushAlarm(bare.Address);   // its data ends at the date
            // A raw alarm frame from an address the modem never added. Its trailing three bytes
            // are too short to decode, so they come back as the hex text "020005".
            s.Modem.Send(0x30, ModemStandIn.Concat(RemoteModule.Bytes("012900000002"), new byte[] { 0x01, 0x00 }, RemoteModule.DateBytes(at), new byte[] { 0x02, 0x00, 0x05 }));
            // Polls up to 50 times at 100 ms, about five seconds, and stops as soon as all four
            // events have arrived.
            for (int i = 0; i < 50 && got.Count < 4; i++)
                Thread.Sleep(100);

            Assert.Equal(4, got.Count);
            IRenvetraEvent w = got.Single(e => e.GetAddress() == wt.Address), p = got.Single(e => e.GetAddress() == pt.Address);
            Assert.Equal("AlarmWaveTherm", w.GetSensor());
            Assert.Equal("8", w.GetStatus());
            Assert.Equal("04/03/2024 05:06", w.GetTime());
            // The value joins sensor, duration in seconds and temperature with commas.
            Assert.Equal("1,90," + T(31.5), w.GetValue());
            Assert.Equal("2,5," + T(-20.25), p.GetValue());
            Assert.Equal("04/03/2024 05:06", got.Single(e => e.GetAddress() == "012900000002").GetTime());
            Assert.Equal("020005", got.Single(e => e.GetAddress() == "012900000002").GetValue());   // too short to decode
            Assert.Equal(bare.Clock.ToString("dd/MM/yyyy HH:mm"), got.Single(e => e.GetAddress() == bare.Address).GetTime());
        }
    }

    [Fact]
    public void HarmlessMistakesEndInAnErrorText()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var pt = s.Modem.Add(new PT100Module());
            var th = s.Modem.Add(new ThermeterModule());
            var therm = Connect(s);

            // Without a draft, GetTemperature on a PT module fails, and the error names the
            // missing Accuracy parameter.
            Assert.Equal(WaveTherm.ErrorEnum.XML_ParamUndefined + "Accuracy", Fails(therm.GetTemperature, pt.Address));
            // Extended datalog is refused for the Thermeter before anything is sent.
            Assert.Equal(WaveTherm.ErrorEnum.XML_InvalidForModule, Fails(therm.GetExtendedDatalog, th.Address, "<ExtendedDatalog NbRecord=\"10\" Start=\"0\"/>"));
        }
    }

    /// <summary>A module that answers each request with its reply code alone.</summary>
    class ShortModule : RemoteModule
    {
        public ShortModule(string address) : base(address) { }
        /// <summary>
        /// Replies with the request code plus 0x80 and no payload. Every reply is too short for any
        /// command that expects data.
        /// </summary>
        public override List<byte[]> Exchange(byte[] frame) { return One(new[] { (byte)(frame[0] + 0x80) }); }
    }

    [Fact]
    public void ShortDateAndFirmwareRepliesKeepTheirErrorText()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var plain = s.Modem.Add(new ShortModule("011900000009"));
            var therm = Connect(s);

            // These short replies give the bare buffer-size error without the " response" suffix
            // that the datalog failures carry.
            Assert.Equal(WaveTherm.ErrorEnum.COM_InvalidBufferSize, Fails(therm.GetDate, plain.Address));
            Assert.Equal(WaveTherm.ErrorEnum.COM_InvalidBufferSize, Fails(therm.GetFirmware, plain.Address));
        }
    }

    [Fact]
    public void GetDispatchesTheInterfaceNameOfSpecificSensorParameters()
    {
        using (var s = new StandIn("WaveTherm.xml"))
        {
            var wt = s.Modem.Add(new WaveThermModule());
            // Bytes 0x01 0x2C from 0x22 give 300 for parameter A, and 0x00 0x07 give 7 for B.
            wt.Put(0x22, 0x01, 0x2C, 0x00, 0x07);
            var therm = Connect(s);

            XmlElement draft = null;
            // Get dispatches on the interface-name string and fills the draft by ref. The draft's
            // XML is the failure message.
            Assert.True(therm.Get(wt.Address, null, "GetSpecificSensorParameterAandB", ref draft), draft.OuterXml);
            Assert.Equal("300", draft.GetAttribute("SensorParameterA"));
            Assert.Equal("7", draft.GetAttribute("SensorParameterB"));
        }
    }
}
