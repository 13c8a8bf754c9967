/*
 * Runs the WaveFlow driver against a StandIn port whose simulated modem holds WaveFlow and
 * FlowMeter modules. Each test preloads module state (parameters keyed by byte offset, indexes,
 * datalogs, clock, events), connects the driver, calls its Get/Set methods, and checks two things:
 * the XML the driver returns in the ref draft string, and the bytes the module ends up storing.
 * Calls take the module's address and report failure through a false return with a reason in the
 * ref error string. A test must connect before it makes any other call.
 */
using System;
using System.Linq;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveFlowTests
{
    /// <summary>
    /// Connects with a null configuration so the default WaveFlow configuration is loaded. It
    /// asserts success, so a test that can't connect fails here rather than inside a later call.
    /// </summary>
    static WaveFlow Connect(StandIn s)
    {
        var flow = new WaveFlow();
        Assert.True(flow.Connect(s.Port, null));
        return flow;
    }


    /// <summary>
    /// Formats a date in the day/month/year and 24-hour form that the driver writes into its reply
    /// attributes. Expected values are built with this helper so they match the driver's output.
    /// </summary>
    static string Shown(DateTime d)
    {
        return d.ToString("dd/MM/yyyy HH:mm");
    }

    [Fact]
    public void ConnectWithAnExplicitThenTheDefaultConfigurationInitAndClose()
    {
        using (var s = new StandIn())
        {
            var flow = new WaveFlow();
            // An explicit configuration file must yield a document that contains the /Waveflow/map
            // node.
            Assert.True(flow.Connect(s.Port, StandIn.OutputFile("waveflow.xml")));
            Assert.NotNull(s.Port.doc.SelectSingleNode("/Waveflow/map"));
            Assert.True(s.Port.SwitchConfiguration("wavetalk.xml"));
            Assert.True(flow.Connect(s.Port, null));
            Assert.NotNull(s.Port.doc.SelectSingleNode("/Waveflow/map"));
            Assert.True(flow.Init(9600, 8, 0, 1, 0x8504));
            // Close must also close the underlying port, as the next assertion checks.
            flow.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void RssiFirmwareAndFlowMeterInternalRssi()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            // 0x52 is 82 in decimal, and GetRSSI reports it as the decimal text "82".
            wf.Rssi = 0x52;
            wf.Version = new byte[] { 0x03, 0x14 };
            var fm = s.Modem.Add(new FlowMeterModule());
            // For a FlowMeter module, firmware comes from parameter 0xA1: the single byte 0x07 is
            // reported padded to four hex digits, "0007". Internal RSSI comes from parameter 0xA5:
            // 0x33 is reported as decimal "51".
            fm.Parameters[0xA1] = new byte[] { 0x07 };
            fm.Parameters[0xA5] = new byte[] { 0x33 };
            var flow = Connect(s);
            string draft = null, error = null;
            Assert.True(flow.GetRSSI(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("82", StandIn.Xml(draft).GetAttribute("RSSI"));
            draft = null;
            Assert.True(flow.GetFirmware(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("0314", StandIn.Xml(draft).GetAttribute("Firmware"));
            draft = null;
            Assert.True(flow.GetFirmware(fm.Address, null, ref draft, ref error), error);
            Assert.Equal("0007", StandIn.Xml(draft).GetAttribute("Firmware"));
            draft = null;
            Assert.True(flow.GetInternalRSSI(fm.Address, null, ref draft, ref error), error);
            Assert.Equal("51", StandIn.Xml(draft).GetAttribute("InternalRSSI"));
        }
    }

    [Fact]
    public void SetDateThenGetDate()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var flow = Connect(s);
            string error = null, draft = null;
            Assert.True(flow.SetDate(wf.Address, null, "<Date Date=\"2025-01-02 03:04\"/>", ref error), error);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 0), wf.Clock);
            // Moves the module's clock forward five minutes, so the read-back must reflect the
            // module's clock and not the value that was last written.
            wf.Clock = wf.Clock.AddMinutes(5);
            error = "stale";
            Assert.True(flow.GetDate(wf.Address, null, ref draft, ref error), error);
            Assert.Null(error);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(Shown(wf.Clock), got.GetAttribute("Date"));
            Assert.Equal("Thursday", got.GetAttribute("DayOfWeek"));
            Assert.True(flow.SetDate(wf.Address, null, got.OuterXml, ref error), error);   // the form GetDate gives
            Assert.Equal(new DateTime(2025, 1, 2, 3, 9, 0), wf.Clock);
        }
    }

    [Fact]
    public void IndexesReadAndWrittenBack()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            // Parameter 0x01 is the operation-mode byte. With the value 0x01 the driver reports
            // NbCounters = 2, so IndexC comes back empty even though the module holds four index
            // values.
            wf.Parameters[0x01] = new byte[] { 0x01 };
            new uint[] { 1000, 2000, 3000, 4000 }.CopyTo(wf.Index, 0);
            wf.Datalog[0].AddRange(new uint[] { 11, 12, 13, 14, 15 });
            wf.Datalog[1].AddRange(new uint[] { 21, 22, 23, 24, 25 });
            wf.DatalogDate = new DateTime(2024, 5, 6, 7, 0, 0);
            var flow = Connect(s);
            string draft = null, error = null;
            Assert.True(flow.GetIndex(wf.Address, null, ref draft, ref error), error);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(new[] { "1000", "2000", "" }, new[] { "IndexA", "IndexB", "IndexC" }.Select(got.GetAttribute));
            Assert.Equal("2", ((XmlElement)got.SelectSingleNode("OpMode")).GetAttribute("NbCounters"));
            draft = null;
            Assert.True(flow.GetExtendedIndex(wf.Address, null, ref draft, ref error), error);
            got = StandIn.Xml(draft);
            // Extended index: suffix 0 is the current index, and suffixes 1 to 5 are the datalog
            // entries in order. For counter A that gives 1000, then 11 through 15; for counter B,
            // 2000, then 21 through 25.
            Assert.Equal(new[] { "1000", "11", "15", "2000", "21", "25" }, new[] { "IndexA0", "IndexA1", "IndexA5", "IndexB0", "IndexB1", "IndexB5" }.Select(got.GetAttribute));
            Assert.Equal(Shown(wf.DatalogDate), got.GetAttribute("Date"));

            // A two-index write changes only A and B. Slots C and D keep their earlier 3000 and
            // 4000.
            Assert.True(flow.SetIndex(wf.Address, null, "<Index IndexA=\"5\" IndexB=\"6\"/>", ref error), error);
            Assert.Equal(new uint[] { 5, 6, 3000, 4000 }, wf.Index);
            // IndexD = 4294967295 is uint.MaxValue, so the full 32-bit range must survive the
            // write and the GetGlobalIndex read.
            Assert.True(flow.SetIndex(wf.Address, null, "<Index IndexA=\"7\" IndexB=\"8\" IndexC=\"9\" IndexD=\"4294967295\"/>", ref error), error);
            draft = null;
            Assert.True(flow.GetGlobalIndex(wf.Address, null, ref draft, ref error), error);
            got = StandIn.Xml(draft);
            Assert.Equal(new[] { "7", "8", "9", "4294967295" }, new[] { "IndexA", "IndexB", "IndexC", "IndexD" }.Select(got.GetAttribute));
        }
    }

    [Fact]
    public void DatalogsAndDatalogSettings()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            // Operation-mode byte 0x03 makes all four counters active. Each counter c gets twelve
            // entries valued 100 × c + i, so an attribute IndexXi maps back to a counter and an
            // entry position. For example, IndexB11 is 100 + 11 = 111.
            wf.Parameters[0x01] = new byte[] { 0x03 };
            for (int c = 0; c < 4; c++)
                wf.Datalog[c].AddRange(Enumerable.Range(0, 12).Select(i => (uint)(100 * c + i)));
            wf.DatalogDate = new DateTime(2024, 5, 6, 7, 0, 0);
            var flow = Connect(s);
            string draft = null, error = null;
            Assert.True(flow.GetDatalog(wf.Address, null, ref draft, ref error), error);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(new[] { "0", "11", "100", "111" }, new[] { "IndexA0", "IndexA11", "IndexB0", "IndexB11" }.Select(got.GetAttribute));
            Assert.Equal(Shown(wf.DatalogDate), got.GetAttribute("Date"));
            draft = null;
            Assert.True(flow.GetExtendedDatalog(wf.Address, null, ref draft, ref error), error);
            got = StandIn.Xml(draft);
            Assert.Equal(new[] { "200", "211", "300", "311" }, new[] { "IndexC0", "IndexC11", "IndexD0", "IndexD11" }.Select(got.GetAttribute));

            Assert.True(flow.SetDatalogPeriod(wf.Address, null, "<DatalogPeriod Coef=\"19\" Unit=\"2\"/>", ref error), error);
            Assert.Equal(new byte[] { 78 }, wf.Parameters[0x07]);
            Assert.True(flow.SetWeeklyDatalog(wf.Address, null, "<WeeklyDatalog WeeklyDatalog=\"3\"/>", ref error), error);
            draft = null;
            Assert.True(flow.GetDatalogPeriod(wf.Address, null, ref draft, ref error), error);
            Assert.Equal(new[] { "19", "2" }, new[] { "Coef", "Unit" }.Select(StandIn.Xml(draft).GetAttribute));
            draft = null;
            Assert.True(flow.GetWeeklyDatalog(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("3", StandIn.Xml(draft).GetAttribute("WeeklyDatalog"));
        }
    }

    [Fact]
    public void PulseWeightsAndLeakThresholdSetThenReadBack()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var flow = Connect(s);
            string error = null;
            Assert.True(flow.SetPulseWeight(wf.Address, null, "<PulseWeight><InputA Value=\"3\" Unit=\"2\"/><InputB Value=\"1\" Unit=\"4\"/></PulseWeight>", ref error), error);
            Assert.Equal(new byte[] { 0x23 }, wf.Parameters[0x03]);
            string draft = null;
            Assert.True(flow.GetPulseWeight(wf.Address, null, ref draft, ref error), error);
            Assert.Equal(new[] { "3", "2", "1", "4" }, new[] { "InputA/@Value", "InputA/@Unit", "InputB/@Value", "InputB/@Unit" }.Select(p => StandIn.Xml(draft).SelectSingleNode(p).Value));
            Assert.True(flow.SetFourInputsPulseWeight(wf.Address, null, "<FourInputsPulseWeight><InputA Value=\"1\" Unit=\"1\"/><InputB Value=\"2\" Unit=\"1\"/>"
                + "<InputC Value=\"5\" Unit=\"3\"/><InputD Value=\"6\" Unit=\"3\"/></FourInputsPulseWeight>", ref error), error);
            draft = null;
            Assert.True(flow.GetFourInputsPulseWeight(wf.Address, null, ref draft, ref error), error);
            Assert.Equal(new[] { "1", "2", "5", "3" }, new[] { "InputA/@Value", "InputB/@Value", "InputC/@Value", "InputD/@Unit" }.Select(p => StandIn.Xml(draft).SelectSingleNode(p).Value));

            Assert.True(flow.SetHighLeak(wf.Address, null, "<HighLeak HighLeakThreshold=\"900\"/>", ref error), error);
            // 900 is 0x0384, stored as two bytes with the high byte first.
            Assert.Equal(new byte[] { 0x03, 0x84 }, wf.Parameters[0x12]);
            draft = null;
            Assert.True(flow.GetHighLeak(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("900", StandIn.Xml(draft).GetAttribute("HighLeakThreshold"));
        }
    }

    [Fact]
    public void LeakAndReverseLeakEvents()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            // This address belongs to the family that IsWaveFlowUSA accepts (see
            // ModelFiltersByAddressFamily).
            var wf = s.Modem.Add(new WaveFlowModule("013000000001"));
            var date = new DateTime(2024, 3, 4, 5, 6, 0);
            wf.LeakEvents.Add(new WaveFlowModule.Leak { Type = 0x42, Flow = 250, Date = date });
            wf.ReverseLeakEvents.Add(new WaveFlowModule.ReverseLeak { Meter = 2, Flow = 300, DetectDuration = 10, CriticalDuration = 5, End = date });
            var flow = Connect(s);
            string draft = null, error = null;
            Assert.True(flow.GetLeakEvents(wf.Address, null, ref draft, ref error), error);
            var events = StandIn.Xml(draft).SelectNodes("Event").Cast<XmlElement>().ToList();
            // The module holds one leak event, yet the reply has five Event elements. Only the
            // first is marked valid; the unused slots report Validity False.
            Assert.Equal(5, events.Count);
            Assert.Equal(new[] { "0", "1", "1", "250", Shown(date), "True" }, new[] { "Type", "Leak", "MeterNumber", "Flow", "Date", "Validity" }.Select(events[0].GetAttribute));
            Assert.Equal("False", events[1].GetAttribute("Validity"));
            draft = null;
            Assert.True(flow.GetReverseLeakEvents(wf.Address, null, ref draft, ref error), error);
            events = StandIn.Xml(draft).SelectNodes("Event").Cast<XmlElement>().ToList();
            // The reverse-leak reply has four Event elements. Slots with no stored event have an
            // empty EndDate.
            Assert.Equal(4, events.Count);
            Assert.Equal(new[] { "2", "300", "10", "5", Shown(date) }, new[] { "MeterNumber", "Flow", "ReverseFlowDetectDuration", "CriticalFlowDuration", "EndDate" }.Select(events[0].GetAttribute));
            Assert.Equal("", events[1].GetAttribute("EndDate"));
        }
    }

    [Fact]
    public void OperationModesGroupNumberBatteryLifeDateAndItsReset()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule("016000000001"));
            var date = new DateTime(2024, 2, 3, 4, 5, 0);
            wf.Parameters[0x90] = RemoteModule.DateBytes(date);
            var flow = Connect(s);
            string error = null;
            Assert.True(flow.SetOperationModes(wf.Address, null, "<OperationModes NbCounters=\"4\" DatalogMode=\"2\" WireCutDetect=\"True\" LowLeakDetect=\"False\" HighLeakDetect=\"True\" ReedDetect=\"False\"/>", ref error), error);
            string group = "<GroupNumber GroupNumber=\"12\"/>";
            Assert.True(flow.SetGroupNumber(wf.Address, null, ref group, ref error), error);
            Assert.Equal(new byte[] { 0x5B }, wf.Parameters[0x01]);

            string[] got = new string[3];
            Assert.True(flow.GetOperationModes(wf.Address, null, ref got[0], ref error), error);
            Assert.True(flow.GetGroupNumber(wf.Address, null, ref got[1], ref error), error);
            Assert.True(flow.GetBatteryLifeDate(wf.Address, null, ref got[2], ref error), error);
            XmlElement[] x = got.Select(StandIn.Xml).ToArray();
            Assert.Equal(new[] { "4", "2", "True", "False", "12", Shown(date) }, new[] {
                x[0].GetAttribute("NbCounters"), x[0].GetAttribute("DatalogMode"), x[0].GetAttribute("WireCutDetect"), x[0].GetAttribute("LowLeakDetect"),
                x[1].GetAttribute("GroupNumber"), x[2].GetAttribute("BatteryLifeDate") });

            XmlElement draft = null;
            // The generic Set takes a command name and an XmlElement draft. On failure the draft
            // carries the error, so its XML becomes the assertion message.
            Assert.True(flow.Set(wf.Address, null, "ResetBatteryLifeDate", ref draft), draft == null ? "" : draft.OuterXml);
            // The reset overwrites the stored date with six zero bytes.
            Assert.Equal(new byte[6], wf.Parameters[0x90]);
        }
    }

    [Fact]
    public void ValveOpenCloseCleanAndState()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var flow = Connect(s);
            string draft = null, error = null;
            // The valve commands take no input, so a null draft is passed. After a close, SVState
            // reads "01"; after an open followed by a clean, it reads "00".
            Assert.True(flow.SetSVClose(wf.Address, null, null, ref error), error);
            Assert.True(flow.GetSVState(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("01", StandIn.Xml(draft).GetAttribute("SVState"));
            Assert.True(flow.SetSVOpen(wf.Address, null, null, ref error), error);
            Assert.True(flow.SetSVClean(wf.Address, null, null, ref error), error);
            draft = null;
            Assert.True(flow.GetSVState(wf.Address, null, ref draft, ref error), error);
            Assert.Equal("00", StandIn.Xml(draft).GetAttribute("SVState"));
        }
    }

    [Fact]
    public void ModelFiltersByAddressFamily()
    {
        var flow = new WaveFlow();
        // One address per family: 0105 is accepted only by IsFlowMeter; 0116, 0130 and 0160 are
        // accepted by IsWaveFlow; 0134 only by IsWaveFlow4800; and 0130 is the only one
        // IsWaveFlowUSA also accepts. A WaveFlow4800 address is not counted as WaveFlow.
        string[] addresses = { "010500000001", "011600000001", "013000000001", "016000000001", "013400000001" };
        Assert.Equal(new[] { true, false, false, false, false }, addresses.Select(flow.IsFlowMeter));
        Assert.Equal(new[] { false, true, true, true, false }, addresses.Select(flow.IsWaveFlow));
        Assert.Equal(new[] { false, false, false, false, true }, addresses.Select(flow.IsWaveFlow4800));
        Assert.Equal(new[] { false, false, true, false, false }, addresses.Select(flow.IsWaveFlowUSA));
    }

    [Fact]
    public void HarmlessMistakesEndInAnErrorTextAndSendNothing()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var fm = s.Modem.Add(new FlowMeterModule());
            var flow = Connect(s);
            string error = null, draft = null;
            // A WaveFlow SetIndex needs at least IndexA and IndexB. With IndexB missing, the call
            // fails and the error text names the missing attribute.
            Assert.False(flow.SetIndex(wf.Address, null, "<Index IndexA=\"5\"/>", ref error));
            Assert.Contains("IndexB", error);
            Assert.False(flow.SetIndex(fm.Address, null, "<Index IndexA=\"5\" IndexB=\"6\" IndexC=\"7\"/>", ref error));
            Assert.Equal(WaveFlow.ErrorEnum.XML_InvalidForModule, error);
            // Both index arrays are still all zero, which shows that neither rejected SetIndex
            // changed the module.
            Assert.Equal(new uint[4], wf.Index);
            Assert.Equal(new uint[4], fm.Index);
            Assert.False(flow.GetGlobalIndex(fm.Address, null, ref draft, ref error));
            Assert.Equal(WaveFlow.ErrorEnum.XML_InvalidForModule, error);
            Assert.False(flow.SetPulseWeight(wf.Address, null, "<PulseWeight><InputA Value=\"3\" Unit=\"2\"/></PulseWeight>", ref error));
            Assert.Contains("draft element", error);
            // When InputB is missing, the pulse-weight call fails before anything is sent, so
            // parameter 0x03 is never created.
            Assert.False(wf.Parameters.ContainsKey(0x03));
        }
    }

    [Fact]
    public void FlowMeterWakeUpKeepsEveryScheduleByte()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var fm = s.Modem.Add(new FlowMeterModule());
            // Preloads ten single-byte parameters at offsets 1 to 10, holding the wake-up schedule
            // and day flags, so the test can check that a SetWakeUp touches only the period.
            byte[] block = { 0x00, 0x00, 0x07, 6, 8, 12, 18, 22, 0x41, 0x1F };
            for (byte offset = 1; offset <= 10; offset++)
                fm.Parameters[offset] = new[] { block[offset - 1] };
            var flow = Connect(s);
            string draft = null, error = null;
            Assert.True(flow.SetWakeUp(fm.Address, null, "<WakeUp WakeUpPeriod=\"45\"/>", ref error), error);
            Assert.True(flow.GetWakeUp(fm.Address, null, ref draft, ref error), error);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(new[] { "6", "8", "12", "18", "45" }, got.SelectNodes("schedule").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(new[] { "True", "False", "True" }, new[] { "daySliceTime/@Monday", "daySliceTime/@Tuesday", "daySliceTime/@Sunday" }.Select(p => got.SelectSingleNode(p).Value));
            Assert.Equal("False", got.SelectSingleNode("dayPeriod/@Saturday").Value);
        }
    }
}
