/*
 * Drives the WaveLog driver against a StandIn that supplies an open port and a simulated modem
 * holding a WaveLogModule, so every call goes through the radio exchange path and its effect is
 * checked on the module's fields. Connected adds the module and links a new WaveLog to the shared
 * port. Each call takes a draft string by ref, which the driver replaces with its XML answer,
 * parsed back with StandIn.Xml. Seed and Expected share one formula, so the text expected for
 * event i is rebuilt independently of the driver. Events flattens the returned Event elements into
 * that same text form for comparison.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveLogTests
{
    /// <summary>
    /// Base time for seeded events, with event i stamped 67 s per index later: event 39 is 2613 s
    /// later, so 05:06:07 becomes 05:49:40.
    /// </summary>
    static readonly DateTime T0 = new DateTime(2025, 3, 4, 5, 6, 7);
    /// <summary>
    /// Type names indexed by (i/4)%4, in the order the tests expect the type bit 0x08 &gt;&gt; k
    /// from Seed's second byte to decode.
    /// </summary>
    static readonly string[] Types = { "Open", "Close", "OpenLapse", "CloseLapse" };


    /// <summary>Event i: input states i%16 with the ack bit, input i%4+1, type (i/4)%4, T0 + 67 s per event.</summary>
    static void Seed(WaveLogModule m, int count)
    {
        // The first byte is 0x80 plus i%16 as input states. The second ORs the input bit 0x10 <<
        // i%4 with the type bit 0x08 >> (i/4)%4, since % and / bind tighter than shifts and shifts
        // tighter than |. For i = 39 that gives 0x80 | 0x04 = 0x84, expected back as input 4, type
        // Close.
        for (int i = 0; i < count; i++)
            m.Events.Add(WaveLogModule.Event((byte)(0x80 | i % 16), (byte)(0x10 << i % 4 | 0x08 >> i / 4 % 4), T0.AddSeconds(67 * i)));
    }

    /// <summary>
    /// Text the driver must give for event i: sensor i%4+1, the type name, and the date in
    /// dd/MM/yyyy HH:mm:ss, in the order Events joins the attributes.
    /// </summary>
    static string Expected(int i)
    {
        return (i % 4 + 1) + " " + Types[i / 4 % 4] + " " + T0.AddSeconds(67 * i).ToString("dd/MM/yyyy HH:mm:ss");
    }

    /// <summary>
    /// Joins Sensor, Type and Date of each direct Event child in document order, so whole lists
    /// compare against Expected sequences; a missing attribute gives an empty part.
    /// </summary>
    static string[] Events(XmlElement result)
    {
        return result.SelectNodes("Event").Cast<XmlElement>().Select(e => e.GetAttribute("Sensor") + " " + e.GetAttribute("Type") + " " + e.GetAttribute("Date")).ToArray();
    }

    /// <summary>
    /// Adds a WaveLogModule to the simulated modem and connects a fresh WaveLog with a null
    /// configuration path. The module is handed out so tests can preset and inspect its state.
    /// </summary>
    static WaveLog Connected(StandIn s, out WaveLogModule m)
    {
        m = s.Modem.Add(new WaveLogModule("011e00000002"));
        var log = new WaveLog();
        Assert.True(log.Connect(s.Port, null));
        return log;
    }

    [Fact]
    public void ConnectLoadsWavelogXmlInitStoresAndCloseClosesThePort()
    {
        using (var s = new StandIn())
        {
            var log = new WaveLog();
            // Init takes the serial settings first; Connect with a null path then loads
            // wavelog.xml, seen through the port document's BaseURI.
            Assert.True(log.Init(19200, 8, 0, 1, 0));
            Assert.True(log.Connect(s.Port, null));
            Assert.EndsWith("/wavelog.xml", s.Port.doc.BaseURI);
            // Closing the WaveLog also closes the shared port.
            log.Close();
            Assert.False(s.Port.IsOpen());
        }
    }

    [Fact]
    public void GetValueShowsInputsOutputsAndStatusAndSetOutputChangesAnOutput()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            // Inputs 0x05 sets bits 0 and 2, so sensors 1 and 3 read Input 1; Outputs 0x02 sets
            // only output 2.
            m.Inputs = 0x05;
            m.Outputs = 0x02;
            // Status byte at offset 0x20: 0x09 sets bits 0 and 3, expected as BatteryLow and
            // ResetDetected True.
            m.Parameters[0x20] = new byte[] { 0x09 };
            string draft = null, error = null;
            // GetValue overwrites draft with its answer, and error serves as the assertion
            // message, so a failure shows the driver's reason.
            Assert.True(log.GetValue(m.Address, null, ref draft, ref error), error);
            XmlElement value = StandIn.Xml(draft);
            Assert.Equal("1-1 2-0 3-1 4-0 / 1-0 2-1 3-0 4-0", IO(value));
            var status = (XmlElement)value.SelectSingleNode("Status");
            Assert.Equal("True False False True", string.Join(" ", new[] { "BatteryLow", "SensorDefault", "DatalogFull", "ResetDetected" }.Select(status.GetAttribute)));

            // Input n picks output n and Level n gives its new value: output 1 is set and output 2
            // cleared, turning 0x02 into 0x01 while outputs 3 and 4 stay 0.
            string output = "<Output Input1=\"1\" Level1=\"1\" Input2=\"1\" Level2=\"0\"/>";
            Assert.True(log.SetOutput(m.Address, null, ref output, ref error), error);
            Assert.Equal(0x01, m.Outputs);
            Assert.True(log.GetValue(m.Address, null, ref draft, ref error), error);
            Assert.Equal("1-1 2-0 3-1 4-0 / 1-1 2-0 3-0 4-0", IO(StandIn.Xml(draft)));
        }
    }

    /// <summary>
    /// Renders Sensor elements as index-input pairs, a slash, then index-output pairs, each in the
    /// order the elements appear.
    /// </summary>
    static string IO(XmlElement value)
    {
        var sensors = value.SelectNodes("Sensor").Cast<XmlElement>().ToArray();
        return string.Join(" ", sensors.Select(e => e.GetAttribute("Index") + "-" + e.GetAttribute("Input")))
            + " / " + string.Join(" ", sensors.Select(e => e.GetAttribute("Index") + "-" + e.GetAttribute("Output")));
    }

    [Fact]
    public void DatalogExtendedDatalogOverTwoFragmentsCountAndInit()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            // Forty events, indices 0 to 39, with 39 the newest.
            Seed(m, 40);
            string draft = null, error = null;
            // GetDatalog returns only the eight newest events, newest first: 39 down to 32.
            Assert.True(log.GetDatalog(m.Address, null, ref draft, ref error), error);
            XmlElement datalog = StandIn.Xml(draft);
            Assert.Equal("4 Close 04/03/2025 05:49:40", Events(datalog)[0]);
            Assert.Equal(Enumerable.Range(32, 8).Reverse().Select(Expected), Events(datalog));
            // The first Event element is event 39. Its input byte 0x87 gives inputs 1 to 3 at 1
            // and input 4 at 0; the 0x80 bit shows as AlarmAckReceived, and AlarmOnDetect stays 0.
            var newest = (XmlElement)datalog.SelectSingleNode("Event");
            // T0 falls on a Tuesday, given as day number 2. Validity is True because the slot
            // holds a stored event.
            Assert.Equal("Tuesday 2 True", newest.GetAttribute("DayOfWeek") + " " + newest.GetAttribute("DayNumber") + " " + newest.GetAttribute("Validity"));
            Assert.Equal("1 1 1 0 0 1", string.Join(" ", new[] { "InputState1", "InputState2", "InputState3", "InputState4", "AlarmOnDetect", "AlarmAckReceived" }
                .Select(((XmlElement)newest.SelectSingleNode("Status")).GetAttribute)));

            // Start is the newest event index and NbRecord the count going back, so 30 from 39
            // covers 39 down to 10. The answer repeats these bounds as First and Last.
            draft = "<ExtendedDatalog NbRecord=\"30\" Start=\"39\"/>";
            Assert.True(log.GetExtendedDatalog(m.Address, null, ref draft, ref error), error);
            XmlElement extended = StandIn.Xml(draft);
            Assert.Equal(Enumerable.Range(10, 30).Reverse().Select(Expected), Events(extended));
            Assert.Equal("39 10", extended.GetAttribute("First") + " " + extended.GetAttribute("Last"));

            draft = null;
            Assert.True(log.GetDatalogCount(m.Address, null, ref draft, ref error), error);
            Assert.Equal("40", StandIn.Xml(draft).GetAttribute("DatalogCount"));
            // SetDatalogInit empties the module's event list, and the count then reads 0.
            Assert.True(log.SetDatalogInit(m.Address, null, ref draft, ref error), error);
            Assert.Empty(m.Events);
            Assert.True(log.GetDatalogCount(m.Address, null, ref draft, ref error), error);
            Assert.Equal("0", StandIn.Xml(draft).GetAttribute("DatalogCount"));
            // With no events, GetDatalog still succeeds, but every Event slot it returns carries
            // Validity False.
            Assert.True(log.GetDatalog(m.Address, null, ref draft, ref error), error);
            Assert.All(StandIn.Xml(draft).SelectNodes("Event").Cast<XmlElement>(), e => Assert.Equal("False", e.GetAttribute("Validity")));
            // An extended read on an empty log succeeds with no Event elements at all.
            draft = "<ExtendedDatalog NbRecord=\"10\" Start=\"0\"/>";
            Assert.True(log.GetExtendedDatalog(m.Address, null, ref draft, ref error), error);
            Assert.Empty(Events(StandIn.Xml(draft)));
        }
    }

    [Fact]
    public void SetDateThenGetDateRssiAndFirmware()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            // An RSSI of 0xC4 is reported as decimal 196, and the version bytes 01 23 as the hex
            // text 0123.
            m.Rssi = 0xC4;
            m.Version = new byte[] { 0x01, 0x23 };
            // SetDate accepts yyyy-MM-dd HH:mm, and the module clock gets 0 seconds.
            string draft = "<SetDate Date=\"2025-01-02 03:04\"/>", error = null;
            Assert.True(log.SetDate(m.Address, null, ref draft, ref error), error);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 0), m.Clock);
            // GetDate answers dd/MM/yyyy HH:mm with the day name and a day number, where Thursday
            // is 4.
            Assert.True(log.GetDate(m.Address, null, ref draft, ref error), error);
            XmlElement date = StandIn.Xml(draft);
            Assert.Equal("02/01/2025 03:04 Thursday 4", date.GetAttribute("Date") + " " + date.GetAttribute("DayOfWeek") + " " + date.GetAttribute("DayNumber"));
            // The day comes before the month here, so 07/03 is read as day 7 of month 3.
            draft = "<SetDate Date=\"07/03/2025 03:04\"/>";                   // the form GetDate gives
            Assert.True(log.SetDate(m.Address, null, ref draft, ref error), error);
            Assert.Equal(new DateTime(2025, 3, 7, 3, 4, 0), m.Clock);
            Assert.True(log.GetRSSI(m.Address, null, ref draft, ref error), error);
            Assert.Equal("196", StandIn.Xml(draft).GetAttribute("RSSI"));
            Assert.True(log.GetFirmware(m.Address, null, ref draft, ref error), error);
            Assert.Equal("0123", StandIn.Xml(draft).GetAttribute("Firmware"));
        }
    }

    [Fact]
    public void ConfigurationParametersSetAndReadBackAndBatteryAndSensorDatesReset()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            // Each case pairs a setter and a getter with a draft, the parameter offset the setter
            // must write, and the bytes expected there. Multi-byte values are high byte first: 600
            // = 0x0258, 1440 = 0x05A0, 3600 = 0x0E10. Flags pack into bits in attribute order:
            // inputs 1 and 3 give 0x05; DatalogActive, AlarmOnDetect and AlarmRepetition give
            // 1+2+8 = 0x0B; SensorDefault alone gives 0x02.
            var cases = new (StandIn.Job set, StandIn.Job get, string draft, byte offset, byte[] stored)[]
            {
                (log.SetAlarmConfiguration, log.GetAlarmConfiguration, "<AlarmConfiguration AlarmInput1=\"True\" AlarmInput2=\"False\" AlarmInput3=\"True\" AlarmInput4=\"False\" AlarmInputType=\"2\" AlarmTimeout=\"30\"/>", 0x02, new byte[] { 0x05 }),
                (log.SetInputParameters, log.GetInputParameters, "<InputParameters LogInput1=\"True\" LogInput2=\"True\" LogInput3=\"False\" LogInput4=\"False\" LapseDuration=\"600\"/>", 0x06, new byte[] { 0x02, 0x58 }),
                (log.SetPeriodicalEmitParameters, log.GetPeriodicalEmitParameters, "<PeriodicalEmitParameters EmitPeriod=\"1440\" EmitHour=\"6\"/>", 0x08, new byte[] { 0x05, 0xA0 }),
                (log.SetOutputPulseDuration, log.GetOutputPulseDuration, "<OutputPulseDuration OutputPulseDuration=\"15\"/>", 0x0B, new byte[] { 15 }),
                (log.SetPeriodicalWakeUpDelay, log.GetPeriodicalWakeUpDelay, "<PeriodicalWakeUpDelay PeriodicalWakeUpDelay=\"3600\"/>", 0x0C, new byte[] { 0x0E, 0x10 }),
                (log.SetOperationModes, log.GetOperationModes, "<OperationModes DatalogActive=\"True\" AlarmOnDetect=\"True\" PeriodicalEmit=\"False\" AlarmRepetition=\"True\"/>", 0x01, new byte[] { 0x0B }),
                (log.SetStatus, log.GetStatus, "<Status BatteryLow=\"False\" SensorDefault=\"True\" DatalogFull=\"False\" ResetDetected=\"False\"/>", 0x20, new byte[] { 0x02 }),
                (log.SetGroupNumber, log.GetGroupNumber, "<GroupNumber GroupNumber=\"7\"/>", 0x0E, new byte[] { 7 }),
                (log.SetWakeUp, log.GetWakeUp, "<WakeUp WakeUpPeriod=\"20\"/>", 0x0F, new byte[] { 20 }),
            };
            foreach (var c in cases)
            {
                // Each case gets a fresh draft and error, so one case's answer never feeds the
                // next setter.
                string draft = c.draft, error = null;
                Assert.True(c.set(m.Address, null, ref draft, ref error), c.draft + ": " + error);
                Assert.Equal(c.stored, m.Parameters[c.offset]);
                // The getter starts from a null draft and must build the whole answer.
                draft = null;
                Assert.True(c.get(m.Address, null, ref draft, ref error), c.draft + ": " + error);
                XmlElement read = StandIn.Xml(draft);
                // Every attribute of the original draft must come back with the same text, so bool
                // spellings and decimal numbers round-trip exactly. The name appears on both sides
                // so a failure shows which attribute differs.
                foreach (XmlAttribute a in StandIn.Xml(c.draft).Attributes)
                    Assert.Equal(a.Name + "=" + a.Value, a.Name + "=" + read.GetAttribute(a.Name));
            }

            // The seconds here are dropped by the date answer, which reads 07:08.
            m.Clock = new DateTime(2025, 5, 6, 7, 8, 9);
            string date = null, fault = null;
            // ResetBatteryLifeDate takes no draft, only the error, and stamps the battery-life
            // date with the module's current clock.
            Assert.True(log.ResetBatteryLifeDate(m.Address, null, ref fault), fault);
            Assert.True(log.GetBatteryLifeDate(m.Address, null, ref date, ref fault), fault);
            XmlElement battery = StandIn.Xml(date);
            Assert.Equal("06/05/2025 07:08 Tuesday 2", battery.GetAttribute("BatteryLifeDate") + " " + battery.GetAttribute("BatteryLifeDate_DayOfWeek") + " " + battery.GetAttribute("BatteryLifeDate_DayNumber"));
            Assert.True(log.ResetSensorDefaultDate(m.Address, null, ref fault), fault);
            // ResetSensorDefaultDate writes the module clock as date bytes at offset 0x91.
            Assert.Equal(RemoteModule.DateBytes(m.Clock), m.Parameters[0x91]);
        }
    }

    [Fact]
    public void PushedAlarmReachesWavePortAlarmWithInputStatesAndDate()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            Connected(s, out m);
            // Inputs 0x0A appears in the alarm status as decimal 10.
            m.Inputs = 0x0A;
            m.Clock = new DateTime(2025, 6, 7, 8, 9, 10);
            RenvetraEvent got = null;
            // The handler only stores the event, and the loop below waits up to 50 × 100 ms = 5 s
            // for it to arrive.
            s.Port.Alarm += (sender, e) => got = (RenvetraEvent)e;
            s.Modem.PushAlarm(m.Address);
            for (int i = 0; i < 50 && got == null; i++)
                Thread.Sleep(100);
            Assert.NotNull(got);
            // Address, sensor name and status are joined so that one assertion shows all three on
            // failure.
            Assert.Equal(m.Address + " AlarmWaveLog 10", got.GetAddress() + " " + got.GetSensor() + " " + got.GetStatus());
            // The event time is the module clock, and GetDayOfWeek gives 6 for it.
            Assert.Equal(m.Clock, got.time);
            Assert.Equal(6, got.GetDayOfWeek());
        }
    }

    [Fact]
    public void ExtendedDatalogCapsNbRecordAt500AndARefusedStartEndsInAnErrorText()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            Seed(m, 40);
            // NbRecord 600 goes out as 500, as the module's RequestedCount shows. With only 40
            // events, the answer is all of them, 39 down to 0.
            string draft = "<ExtendedDatalog NbRecord=\"600\" Start=\"39\"/>", error = null;
            Assert.True(log.GetExtendedDatalog(m.Address, null, ref draft, ref error), error);
            Assert.Equal(500, m.RequestedCount);
            Assert.Equal(Enumerable.Range(0, 40).Reverse().Select(Expected), Events(StandIn.Xml(draft)));
            Assert.Equal("39 0", StandIn.Xml(draft).GetAttribute("First") + " " + StandIn.Xml(draft).GetAttribute("Last"));

            // Start 40 is past the newest index 39, so the module refuses and the call returns
            // false with the text below.
            draft = "<ExtendedDatalog NbRecord=\"10\" Start=\"40\"/>";
            Assert.False(log.GetExtendedDatalog(m.Address, null, ref draft, ref error));
            Assert.Equal("invalid parameter value : faulty response", error);
        }
    }

    [Fact]
    public void SetOutputWithoutAttributesFillsATemplateAndSendsNothing()
    {
        using (var s = new StandIn("wavelog.xml"))
        {
            WaveLogModule m;
            var log = Connected(s, out m);
            // All four outputs are on, so the test can show that the failed call leaves them as
            // they were.
            m.Outputs = 0x0F;
            string draft = "<Output/>", error = null;
            // An Output element with no Input or Level attributes is rejected: false, the error
            // text below, and Outputs still 0x0F.
            Assert.False(log.SetOutput(m.Address, null, ref draft, ref error));
            Assert.Equal("parameter not defined in the XML configuration file : draft element", error);
            Assert.Equal(0x0F, m.Outputs);
        }
    }
}
