/*
 * Exercises WaveFlow2 against a simulated modem loaded from waveflow.xml. Each test adds a
 * WaveFlowModule to the StandIn, connects a WaveFlow2 to its port, and then calls the
 * parameter-helper, write-parameter, read-parameter and daily-consumption methods. Those methods
 * take an XML draft by ref and replace it with their answer. The assertions compare that XML with
 * the module's stored parameter bytes and datalog.
 */
using System;
using System.Linq;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveFlow2Tests
{
    /// <summary>
    /// These mode elements are shared by the write drafts. The Mask element marks every mode field
    /// as one to apply, and the first test expects these three elements to lead the writing
    /// template.
    /// </summary>
    const string Modes = "<ExtendedFunctionMode BubbleUp=\"True\" BackFlow=\"False\"/>"
        + "<OpMode NbCounters=\"1\" DatalogMode=\"2\" WireCutDetect=\"True\" LowLeakDetect=\"False\" HighLeakDetect=\"False\" ReedDetect=\"False\"/>"
        + "<Mask BubbleUp=\"True\" BackFlow=\"True\" NbCounters=\"True\" DatalogMode=\"True\" WireCutDetect=\"True\" LowLeakDetect=\"True\" HighLeakDetect=\"True\" ReedDetect=\"True\"/>";

    /// <summary>
    /// Fails the test at once if the connection is refused, so later calls never run against an
    /// unconnected instance. The second argument is passed as null.
    /// </summary>
    static WaveFlow2 Connect(StandIn s)
    {
        var flow = new WaveFlow2();
        Assert.True(flow.Connect(s.Port, null));
        return flow;
    }


    /// <summary>
    /// Returns the names of the XML fragment's child elements in document order, so tests can check
    /// both which elements are present and the order of the template.
    /// </summary>
    static string[] Names(string xml)
    {
        return StandIn.Xml(xml).ChildNodes.Cast<XmlNode>().Select(n => n.Name).ToArray();
    }

    [Fact]
    public void ParameterHelperThenWriteParametersReadBack()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var flow = Connect(s);
            // false asks for the reading template and true for the writing one. The asserts below
            // expect BatteryLifeCounter only when reading, OpMode only when writing, and the first
            // four writing entries in a fixed order.
            string[] reading = Names(flow.ParameterHelper(false, wf.Address)), writing = Names(flow.ParameterHelper(true, wf.Address));
            Assert.Contains("BatteryLifeCounter", reading);
            Assert.DoesNotContain("BatteryLifeCounter", writing);
            Assert.Equal(new[] { "ExtendedFunctionMode", "OpMode", "Mask", "ExtendedOperationMode" }, writing.Take(4));
            Assert.Contains("GroupNumber", writing);
            Assert.DoesNotContain("Status", reading.Concat(writing));
            Assert.DoesNotContain("OpMode", reading);

            string draft = "<Parameters>" + Modes + "<GroupNumber Value=\"7\"/><LowLeakThreshold Value=\"0x0123\"/></Parameters>";
            // The draft is replaced by the answer, so on failure the assertion message shows what
            // came back.
            Assert.True(flow.WriteParameters(wf.Address, null, ref draft), draft);
            Assert.Equal(new byte[] { 0x08 }, wf.Parameters[0x02]);
            Assert.Equal(new byte[] { 0x19 }, wf.Parameters[0x01]);
            // The read request names only two elements, yet the result checked below also holds
            // ExtendedFunctionMode and OpMode. Values come back as hex strings: GroupNumber
            // written as 7 reads back as 0x07.
            draft = "<Parameters><GroupNumber/><LowLeakThreshold/></Parameters>";
            Assert.True(flow.ReadParameters(wf.Address, null, ref draft), draft);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(new[] { "0x07", "0x0123", "True", "1", "2" }, new[] { "GroupNumber/@Value", "LowLeakThreshold/@Value", "ExtendedFunctionMode/@BubbleUp", "OpMode/@NbCounters", "OpMode/@DatalogMode" }
                .Select(p => got.SelectSingleNode(p).Value));
        }
    }

    [Fact]
    public void DailyConsumptionOfOneAndOfFourCounters()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var one = s.Modem.Add(new WaveFlowModule());
            one.Index[0] = 3000000100;
            // One counter holds 24 datalog values, 3000000000 to 3000000023, plus a separate
            // current index of 3000000100. This lets IndexA0 and IndexA23 be told apart from
            // CurrentIndexA.
            one.Datalog[0].AddRange(Enumerable.Range(0, 24).Select(i => (uint)(3000000000 + i)));
            one.DatalogDate = new DateTime(2024, 6, 7, 8, 0, 0);
            // 0x23 is 35, the PulseWeightA value expected in the header.
            one.Parameters[0x03] = new byte[] { 0x23 };
            var four = s.Modem.Add(new WaveFlowModule("013000000002"));
            // With this byte the module reports four counters. Counter c logs 100*c+i for six
            // values, so IndexB5 is 105 and IndexD0 is 300.
            four.Parameters[0x01] = new byte[] { 0x03 };
            for (int c = 0; c < 4; c++)
                four.Datalog[c].AddRange(Enumerable.Range(0, 6).Select(i => (uint)(100 * c + i)));
            var flow = Connect(s);

            // The draft starts null and is filled by the call. IndexB0 comes back empty for the
            // one-counter module because only counter A has records.
            string draft = null;
            Assert.True(flow.DailyConsumption(one.Address, null, ref draft), draft);
            XmlElement got = StandIn.Xml(draft);
            Assert.Equal(new[] { "3000000000", "3000000023", "", "3000000100", "3000000000", "35", one.Clock.ToString(), "0" }, new[] {
                got.GetAttribute("IndexA0"), got.GetAttribute("IndexA23"), got.GetAttribute("IndexB0"),
                got.SelectSingleNode("IndexZone/@CurrentIndexA").Value, got.SelectSingleNode("IndexZone/@DailyIndexA").Value,
                got.SelectSingleNode("Header/@PulseWeightA").Value, got.SelectSingleNode("Header/@CurrentRTC").Value,
                got.SelectSingleNode("Header/OpMode/@NbCounters").Value });

            draft = null;
            Assert.True(flow.DailyConsumption(four.Address, null, ref draft), draft);
            got = StandIn.Xml(draft);
            // IndexA6 is empty because each counter holds only six records, numbered 0 to 5.
            Assert.Equal(new[] { "0", "5", "105", "300", "305", "" }, new[] { "IndexA0", "IndexA5", "IndexB5", "IndexD0", "IndexD5", "IndexA6" }.Select(got.GetAttribute));
        }
    }

    [Fact]
    public void RoutedCallsGiveTheRepeaterCountAndRefusedParametersAreFlagged()
    {
        using (var s = new StandIn("waveflow.xml"))
        {
            var wf = s.Modem.Add(new WaveFlowModule());
            var flow = Connect(s);
            // BatteryLifeCounter is absent from the writing template, and GroupNumber arrives
            // already marked with Error.
            string draft = "<Parameters>" + Modes + "<BatteryLifeCounter Value=\"0x0005\"/><GroupNumber Value=\"3\" Error=\"True\"/></Parameters>";
            // The route is a comma-separated repeater list. The asserted radio parameter is the
            // count 02 followed by both repeater addresses.
            Assert.True(flow.WriteParameters(wf.Address, "011500000002,011500000003", ref draft), draft);
            Assert.Equal(RemoteModule.Bytes("02011500000002011500000003"), s.Modem.RadioParams[7]);
            XmlElement got = StandIn.Xml(draft);
            // The refused element gets Error=True while the accepted one loses its stale Error
            // attribute, so the flag reflects only this write.
            Assert.Equal("True", ((XmlElement)got.SelectSingleNode("BatteryLifeCounter")).GetAttribute("Error"));
            Assert.False(((XmlElement)got.SelectSingleNode("GroupNumber")).HasAttribute("Error"));
            Assert.False(wf.Parameters.ContainsKey(0x0D));
            Assert.Equal(new byte[] { 0x03 }, wf.Parameters[0x0A]);
        }
    }
}
