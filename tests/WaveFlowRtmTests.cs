/*
 * Drives WaveFlowRTM against a simulated modem. Each test adds one or more WaveFlowRtmModule
 * instances, sets their parameter bytes, indexes and logs, and points a WaveFlowRTM at a module's
 * address. It then checks the decoded header, values and error text. Pulse modules are created
 * with one argument and encoder modules with a second true argument. Unsolicited alarms and
 * bubble-ups arrive through static events on WaveFlowRTM and WavePort. Those tests subscribe, wait
 * for delivery from another thread, and unsubscribe and restore EnableEvents in finally blocks,
 * because static state outlives a test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WaveFlowRtmTests
{
    /// <summary>
    /// Builds a reader bound to the StandIn's port and aimed at the module's address, so every call
    /// made through it goes to that module.
    /// </summary>
    static WaveFlowRTM Rtm(StandIn s, RemoteModule m)
    {
        return new WaveFlowRTM(s.Port) { Address = m.Address };
    }

    /// <summary>
    /// Polls up to 50 times at 100 ms, about five seconds, for a value set by an event handler on
    /// another thread. It returns the value even if it is still null, so the caller's assertion
    /// reports the timeout.
    /// </summary>
    static T Wait<T>(Func<T> got) where T : class
    {
        for (int i = 0; i < 50 && got() == null; i++)
            Thread.Sleep(100);
        return got();
    }

    [Fact]
    public void GetIndexGivesHeaderOperatingModeAndFourPulseIndexes()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            // 70000 and 0xFFFFFFF0 check that indexes above 16 bits and near the 32-bit limit come
            // back unchanged.
            m.Indexes = new uint[] { 1, 70000, 3, 0xFFFFFFF0 };
            // The test expects the pulse value read from this byte for port 0 to be cubic meters
            // with a weight of 2.
            m.Parameters[0x19] = new byte[] { 0x62 };
            IHeader ih; uint[] indexes; string error;
            Assert.True(Rtm(s, m).GetIndex(out ih, out indexes, out error), error);
            var h = (Header)ih;
            Assert.Equal(eProfile.Pulse, h.profile.Value);
            // The pulse module's four indexes go with four-port management in the returned
            // operating mode.
            Assert.Equal(OperatingModePulse.ePortManagement.FourPorts, ((OperatingModePulse)h.operatingMode).PortManagement);
            Assert.Equal(m.Clock, h.currentRTC.Time);
            Assert.Equal(m.Indexes, indexes);
            eVolumeUnit unit; byte pulse;
            Assert.True(h.GetPulseValue(0, out unit, out pulse, out error), error);
            Assert.Equal(eVolumeUnit.CubicMeters, unit);
            Assert.Equal(2, pulse);
        }
    }

    [Fact]
    public void GetIndexOfAnEncoderGivesTwoIndexesAndEachPortsEncoderProfile()
    {
        using (var s = new StandIn())
        {
            // The true argument makes an encoder module. It stores four indexes, but only the
            // first two are returned, one per encoder port.
            var m = s.Modem.Add(new WaveFlowRtmModule("015100000002", true));
            m.Indexes = new uint[] { 11, 22, 33, 44 };
            m.EncoderUnit = new ushort[] { 0x0102, 0x0304 };
            m.EncoderModel = new ushort[] { 307, 1208 };
            IHeader ih; uint[] indexes; string error;
            Assert.True(Rtm(s, m).GetIndex(out ih, out indexes, out error), error);
            Assert.Equal(new uint[] { 11, 22 }, indexes);
            ushort unit, model;
            for (byte port = 0; port < 2; port++)
            {
                // Each port's unit and model are taken from the header that GetIndex returned.
                Assert.True(ih.GetEncoderProfile(port, out unit, out model, out error), error);
                Assert.Equal(m.EncoderUnit[port], unit);
                Assert.Equal(m.EncoderModel[port], model);
            }
        }
    }

    [Fact]
    public void GetDailyConsumptionProfileGivesCurrentAndFiveDailyIndexesPerPort()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            m.Parameters[0xFF] = new byte[] { 0x00, 0x05 };
            // The test expects 0x01 0x2C to be read as 300 records, since 1*256 + 44 = 300.
            m.Parameters[0x14] = new byte[] { 0x01, 0x2C };
            m.Indexes = new uint[] { 100, 200, 0, 0 };
            // Port 1 has five daily indexes besides its current index of 200. No daily indexes are
            // set for port 0.
            m.Daily[1] = new uint[] { 195, 190, 185, 180, 175 };
            IHeader h; IRTC rtc; IDataloggingParams dp; object[] indexes; uint[] values; string error;
            var rtm = Rtm(s, m);
            // The returned RTC holds only the date part of the module clock. indexes holds one
            // object per port, two here, which are decoded by a later call.
            Assert.True(rtm.GetDailyConsumptionProfile(out h, out rtc, out dp, out indexes, out error), error);
            Assert.Equal(m.Clock.Date, rtc.Time);
            Assert.Equal(300, dp.NumberOfRecords);
            Assert.Equal(2, indexes.Length);
            // Decoding port 1 gives its current index first and then its five stored daily values:
            // 200, 195, 190, 185, 180, 175. Port 2 fails because only two objects exist.
            Assert.True(rtm.GetDailyConsumptionProfileFromObject(1, indexes, out values, out error), error);
            Assert.Equal(new uint[] { 200, 195, 190, 185, 180, 175 }, values);
            Assert.False(rtm.GetDailyConsumptionProfileFromObject(2, indexes, out values, out error));
        }
    }

    [Fact]
    public void ReadDataloggingTableOfAPulseMeterJoinsTheChosenPortsRecordsOverThreeFragments()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule("015100000003"));
            // With 25 values per fragment, the requested window of records 5 to 34 crosses the
            // boundary at 25, so the reader must join several answers to build it.
            m.ValuesPerFragment = 25;
            m.Datalog[0].AddRange(Enumerable.Range(0, 60).Select(i => (uint)i));
            m.Datalog[1].AddRange(Enumerable.Range(1000, 60).Select(i => (uint)i));
            IHeader h; IDataloggingParams dp; IRTC rtc; object[] ports; uint[] values; string error;
            var rtm = Rtm(s, m);
            // Both ports are selected, and 30 records are asked for after skipping the first 5.
            Assert.True(rtm.ReadDataloggingTable(new[] { true, true }, 30, 5, out h, out dp, out rtc, out ports, out error), error);
            Assert.Equal(m.Clock.Date, rtc.Time);
            // Each port's object decodes to the same 30-record slice of its own log, so records
            // from the two ports are not mixed.
            Assert.True(rtm.ReadDataloggingTableFromObject(0, ports, out values, out error), error);
            Assert.Equal(m.Datalog[0].Skip(5).Take(30), values);
            Assert.True(rtm.ReadDataloggingTableFromObject(1, ports, out values, out error), error);
            Assert.Equal(m.Datalog[1].Skip(5).Take(30), values);
        }
    }

    [Fact]
    public void ReadDataloggingTableWithDataloggingOffSaysSo()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            // With this operating-mode value, datalogging is off. The call returns false with that
            // message rather than an empty table.
            m.Parameters[0xFF] = new byte[] { 0x00, 0x03 };
            IHeader h; IDataloggingParams dp; IRTC rtc; object[] ports; string error;
            Assert.False(Rtm(s, m).ReadDataloggingTable(new[] { true }, 1, 0, out h, out dp, out rtc, out ports, out error));
            Assert.Equal("Datalogging not set", error);
        }
    }

    [Fact]
    public void ReadTOUBucketsGivesOneTotalizerPerPortAfterTheTOUParameter()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            m.Parameters[0xFF] = new byte[] { 0x04, 0x06 };
            m.Parameters[0x60] = new byte[] { 1, 3, 6, 9, 12, 15, 18 };
            // Parameter 0x60 holds seven bytes, and bucket 2 holds seven values. The first value
            // becomes CurrentReading and the remaining six the Totalizers array.
            m.Buckets[2] = new uint[] { 700, 10, 20, 30, 40, 50, 60 };
            IHeader h; IRTC rtc; ITotalizer[] totalizers; string error;
            Assert.True(Rtm(s, m).ReadTOUBuckets(out h, out rtc, out totalizers, out error), error);
            // Unlike the daily profile and the datalogging table, this read keeps the full clock
            // time, not just the date.
            Assert.Equal(m.Clock, rtc.Time);
            // Three totalizers come back for this mode, and index 2 matches Buckets[2].
            Assert.Equal(3, totalizers.Length);
            Assert.Equal(700u, totalizers[2].CurrentReading);
            Assert.Equal(new uint[] { 10, 20, 30, 40, 50, 60 }, totalizers[2].Totalizers);
        }
    }

    [Fact]
    public void ReadLeakEventTableGivesOnlyEventsWithADate()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            var when = new DateTime(2024, 3, 4, 5, 6, 7);
            m.Leaks.Add(new WaveFlowRtmModule.Leak { Status = 0x82, Rate = 513, Date = when });
            // This null slot yields no ILeakEvent, so three slots give two events.
            m.Leaks.Add(null);
            m.Leaks.Add(new WaveFlowRtmModule.Leak { Status = 0x01, Rate = 7, Date = when.AddDays(1) });
            IHeader h; ILeakEvent[] events; string error;
            Assert.True(Rtm(s, m).ReadLeakEventTable(out h, out events, out error), error);
            Assert.Equal(2, events.Length);
            // The test expects status 0x82 to give port 2 and a residual leak type, and the rate
            // to pass through as 513.
            Assert.Equal(2, events[0].Port);
            Assert.Equal(513, events[0].ConsumptionRate);
            Assert.Equal(when, events[0].Date.Time);
            Assert.Equal((int)LeakEvent.eLeakType.Residual, events[0].GetLeakType());
            Assert.Equal(when.AddDays(1), events[1].Date.Time);
        }
    }

    [Fact]
    public void ReadParametersThenWriteThemWithAPulseModeAndReadThemBack()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            // The test expects 0x29 to read back as kiloliters with a pulse weight of 3 for port
            // 1, and 0x13 as a period of 10 in five-minute units.
            m.Parameters[0x07] = new byte[] { 0x29 };
            m.Parameters[0x1A] = new byte[] { 0x13 };
            var rtm = Rtm(s, m);
            var read = new Parameters();
            string error; IProfile profile; IRTC rtc; byte period; eSamplingTimeUnit unit; eVolumeUnit volume; byte pulse;
            // Each Add registers an item to read. && stops at the first failure, leaving error set
            // by that call.
            Assert.True(read.AddProfile(out error) && read.AddRTC(out error) && read.AddSamplingReadingPeriod(out error) && read.AddPulseValue(1, out error));
            Assert.True(rtm.ReadParameters(read, out error), error);
            Assert.True(read.Get(out profile, out error), error);
            Assert.True(read.Get(out rtc, out error), error);
            Assert.Equal(eProfile.Pulse, profile.Value);
            Assert.Equal(m.Clock, rtc.Time);
            Assert.True(read.GetSamplingReadingPeriod(out period, out unit, out error), error);
            Assert.Equal(10, period);
            Assert.Equal(eSamplingTimeUnit.Minutes5, unit);
            Assert.True(read.GetPulseValue(1, out volume, out pulse, out error), error);
            Assert.Equal(eVolumeUnit.kiloLiters, volume);
            Assert.Equal(3, pulse);

            // The constructor argument is a mask built from Check constants, here datalogging and
            // extreme leak detection. The test expects the stored operating mode to become 0x00
            // 0x4F.
            var mode = new OperatingModePulse(OperatingModePulse.CheckDatalogging | OperatingModePulse.CheckExtremeLeakDetection)
            {
                Datalogging = OperatingMode.eDataloging.OnceAMonth,
                ExtremeLeakDetection = eActivate.Activated,
                PortManagement = OperatingModePulse.ePortManagement.OnePort,
            };
            var write = new Parameters();
            var when = new DateTime(2025, 1, 2, 3, 4, 5);
            // The write still returns true, but the test expects the backflow detection period and
            // the encoder model for port 0 to be reported through GetWritingErrors on this pulse
            // module.
            Assert.True(write.AddGroupPollingMode(9, out error) && write.AddRTC(new RTC { Time = when }, out error)
                && write.AddBackflowDetectionPeriod(0, 5, out error) && write.AddEncoderModel(0, 307, out error));
            Assert.True(rtm.WriteParameters(mode, write, out error), error);
            Assert.Equal(new byte[] { 0x00, 0x4F }, m.Parameters[0xFF]);
            Assert.Equal(when, m.Clock);
            Assert.Equal(2, write.GetWritingErrors(out error));
            // The two errors are sorted by byte value, so the check does not depend on the order
            // in which they are reported.
            Assert.Equal(new object[] { eEncoder.ModelPortA, eBackflow.DetectionPeriodA },
                new[] { write.GetWritingError(0, out error), write.GetWritingError(1, out error) }.OrderBy(k => Convert.ToByte(k)));

            var back = new Parameters();
            IOperatingMode readMode; byte polling;
            Assert.True(back.AddGroupPollingMode(out error) && back.AddProfile(out error));
            Assert.True(rtm.ReadParameters(back, out error), error);
            Assert.True(back.GetGroupPollingMode(out polling, out error), error);
            Assert.Equal(9, polling);
            // Decoding the operating mode takes the reader's profile field as an argument.
            Assert.True(back.Get(rtm.profile, out readMode, out error), error);
            Assert.Equal(OperatingMode.eDataloging.OnceAMonth, readMode.Datalogging);
            Assert.Equal(eActivate.Activated, readMode.ExtremeLeakDetection);

            var enc = s.Modem.Add(new WaveFlowRtmModule("015100000008", true));
            // The encoder module starts without parameter 0x58. The test expects the alarm
            // configuration to be the item reported as a writing error.
            enc.Parameters.Remove(0x58);
            var ports = new Parameters();
            Assert.True(ports.AddEncoderModel(1, 1208, out error) && ports.AddEncoderUnit(0, 3, out error) && ports.AddEncoderUnit(1, 4, out error)
                && ports.AddAlarmConfiguration(new AlarmConfigurationEncoder(), out error));
            // The operating mode is built with mask 0. The listed port parameters are still
            // written, as the check below shows.
            Assert.True(Rtm(s, enc).WriteParameters(new OperatingModeEncoder(0), ports, out error), error);
            // Parameters 0x1D to 0x20 are read as big-endian 16-bit values. The first stays 0
            // because only port 1's model was written, and the units come out as 3 and 4.
            Assert.Equal(new[] { 0, 1208, 3, 4 }, new byte[] { 0x1D, 0x1E, 0x1F, 0x20 }.Select(id => enc.Parameters[id][0] * 256 + enc.Parameters[id][1]));
            Assert.IsType<AlarmConfigurationEncoder>(ports.GetWritingError(0, out error));
            ports = new Parameters();
            ushort model, encoderUnit;
            Assert.True(ports.AddEncoderModel(1, out error) && ports.AddEncoderUnit(1, out error));
            Assert.True(Rtm(s, enc).ReadParameters(ports, out error), error);
            Assert.True(ports.GetEncoderModel(1, out model, out error), error);
            Assert.True(ports.GetEncoderUnit(1, out encoderUnit, out error), error);
            Assert.Equal(new[] { 1208, 4 }, new[] { model, encoderUnit }.Select(v => (int)v));
        }
    }

    [Fact]
    public void WrittenOperatingModesKeepEveryBitOfBothProfiles()
    {
        using (var s = new StandIn())
        {
            var pulse = s.Modem.Add(new WaveFlowRtmModule());
            var encoder = s.Modem.Add(new WaveFlowRtmModule("015100000004", true));
            // Both constructors get wide masks, and the expected two-byte operating modes below
            // must reflect every property assigned in these initializers.
            var p = new OperatingModePulse(0x3C7F)
            {
                NetworkConfiguration = OperatingMode.eNetworkConfiguration.DriveByOnly,
                BubbleUpManagement = eActivate.Activated,
                TOUBucketManagement = eActivate.Activated,
                ResidualLeakDetection = eActivate.Activated,
                TamperLeakDetection = eActivate.Deactivated,
                Datalogging = OperatingMode.eDataloging.OnceAweek,
                PortManagement = OperatingModePulse.ePortManagement.ThreePorts,
            };
            var e = new OperatingModeEncoder(0x3FFF)
            {
                NetworkConfiguration = OperatingMode.eNetworkConfiguration.WalkByOnly,
                BackflowDetection = eActivate.Deactivated,
                MisreadDetection = eActivate.Activated,
                CommunicationFaultDetection = eActivate.Deactivated,
                ExtremeLeakDetection = eActivate.Activated,
                PortManagement = OperatingModeEncoder.ePortManagement.TwoPorts,
            };
            string error;
            var list = new Parameters();
            // Operating modes are written together with a parameter list, and the same one-item
            // list is reused for both modules.
            Assert.True(list.AddGroupPollingMode(1, out error));
            Assert.True(Rtm(s, pulse).WriteParameters(p, list, out error), error);
            Assert.True(Rtm(s, encoder).WriteParameters(e, list, out error), error);
            Assert.Equal(new byte[] { 0x2C, 0x2A }, pulse.Parameters[0xFF]);
            Assert.Equal(new byte[] { 0x32, 0xC1 }, encoder.Parameters[0xFF]);
        }
    }

    [Fact]
    public void SetIndexSetRouteAndResetAlarm()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            m.Indexes = new uint[] { 1, 2, 3, 4 };
            var rtm = Rtm(s, m);
            string error;
            // Only ports A and C are flagged, so the 9 given for B and D is ignored and those
            // indexes keep 2 and 4. error stays null on success.
            Assert.True(rtm.SetIndex(new PulseWritingType { PortA = true, PortC = true }, 0x01020304, 9, 70000, 9, out error), error);
            Assert.Null(error);
            Assert.Equal(new uint[] { 0x01020304, 2, 70000, 4 }, m.Indexes);
            // CutCable together with HighThreshold is expected to be stored as 0x09 in parameter
            // 0x58.
            Assert.True(rtm.SetRoute(new AlarmConfigurationPulse { CutCable = true, HighThreshold = true }, out error), error);
            Assert.Equal(new byte[] { 0x09 }, m.Parameters[0x58]);
            // The reset frame recorded by the module is c0 followed by the address given here.
            Assert.True(rtm.ResetAlarm("40015000000001", out error), error);
            Assert.Equal("c040015000000001", RemoteModule.Hex(m.AlarmResets.Single()));
        }
    }

    [Fact]
    public void EncoderModelAndInternalDataOfTheReadPortOnly()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule("015100000005", true));
            // Only port A has encoder data, so port B's byte in each returned pair is 0.
            m.EncoderManufacturer[0] = 0x12;
            m.EncoderModelCode[0] = 0x34;
            m.EncoderData[0] = new byte[] { 7, 8, 9 };
            var rtm = Rtm(s, m);
            byte[] manufacturer, model, dataA, dataB; string error;
            // The call returns true with partial data and still sets error to name the failing
            // port, so callers must read error even on success.
            Assert.True(rtm.GetEncoderModel(out manufacturer, out model, out error));
            Assert.Equal(new byte[] { 0x12, 0 }, manufacturer);
            Assert.Equal(new byte[] { 0x34, 0 }, model);
            Assert.Equal("sensor B error", error);
            Assert.True(rtm.GetEncoderInternalData(out manufacturer, out model, out dataA, out dataB, out error));
            Assert.Equal(new byte[] { 0x12, 0 }, manufacturer);
            Assert.Equal(m.EncoderData[0], dataA);
            // Port B's internal data is null rather than empty, and the message differs from the
            // one GetEncoderModel gives.
            Assert.Null(dataB);
            Assert.Equal("Encoder parameters not set on port B", error);
        }
    }

    [Fact]
    public void WriteBubbleUpThenAnUnsolicitedBubbleUpIsReadWithItsSender()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            // Parameter 0x0A holds 0x21, the group polling value that ReadBubbleUp is expected to
            // report later.
            m.Parameters[0x0A] = new byte[] { 0x21 };
            var rtm = Rtm(s, m);
            string error;
            var list = new Parameters();
            // The starting hour 6:30:00 is stored as three bytes in 0x68. The mode, with only
            // bubble-up checked, is expected to leave 0x08 in the first byte of the operating
            // mode.
            Assert.True(list.AddBubbleUpStartingHour(6, 30, 0, out error) && list.AddBubbleUpStepTime(4, out error));
            var mode = new OperatingModePulse(OperatingModePulse.CheckBubbleUpManagement) { BubbleUpManagement = eActivate.Activated };
            Assert.True(rtm.WriteBubbleUp(mode, list, out error), error);
            Assert.Equal(new byte[] { 6, 30, 0 }, m.Parameters[0x68]);
            Assert.Equal(0x08, m.Parameters[0xFF][0]);

            BubbleUpEvent got = null;
            // Keeps only the first event, so a repeated delivery cannot replace the one checked
            // below.
            BubbleUpEvent.EventHandler handler = (sender, e) => got = got ?? e;
            // BubbleUp is static, so the handler is removed in finally to keep it from running
            // during other tests.
            WaveFlowRTM.BubbleUp += handler;
            try
            {
                // The bubble-up is sent with 0x0A among its arguments, which is the parameter
                // holding the group polling value read back below.
                m.SendBubbleUp(s.Modem, 0x05, 0x0A);
                Assert.NotNull(Wait(() => got));
            }
            finally
            {
                WaveFlowRTM.BubbleUp -= handler;
            }
            Assert.Equal(m.Address, got.SensorAddress);
            IHeader h; IParameters values; IProfile profile; byte polling;
            // ReadBubbleUp turns the received event into a header and parameter values. The test
            // expects the module clock, activated bubble-up management, the pulse profile and a
            // polling value of 0x21.
            Assert.True(rtm.ReadBubbleUp(got, out h, out values));
            Assert.Equal(m.Clock, ((Header)h).currentRTC.Time);
            Assert.Equal(eActivate.Activated, ((Header)h).operatingMode.BubbleUpManagement);
            Assert.True(values.Get(out profile, out error), error);
            Assert.True(values.GetGroupPollingMode(out polling, out error), error);
            Assert.Equal(eProfile.Pulse, profile.Value);
            Assert.Equal(0x21, polling);
        }
    }

    [Fact]
    public void UnsolicitedAlarmsGiveAPulseOrEncoderAlarmOfTheirSender()
    {
        using (var s = new StandIn())
        {
            var pulse = s.Modem.Add(new WaveFlowRtmModule());
            pulse.Parameters[0x01] = new byte[] { 0x05 };       // low battery, tamper on port B
            pulse.Parameters[0x02] = new byte[] { 0x01 };       // residual leak on port A
            pulse.AlarmValue = 300;
            var encoder = s.Modem.Add(new WaveFlowRtmModule("015100000006", true));
            encoder.Parameters[0x01] = new byte[] { 0x20 };     // backflow on port A
            encoder.AlarmValue = 3;
            // A reader is constructed for the port but never stored. The test relies on that
            // construction alone for alarms to be raised as events.
            new WaveFlowRTM(s.Port);
            RenvetraAlarm got = null;
            int calls = 0;
            // Counts every call but keeps only the first alarm, so a later null argument shows up
            // only in calls.
            WaveflowRTMAlarm.AlarmHandler handler = (sender, a) => { calls++; got = got ?? a; };
            WaveFlowRTM.Alarm += handler;
            try
            {
                s.Modem.PushAlarm(pulse.Address);
                // A pulse module's alarm arrives as WaveflowRTMPulseAlarm. The low-battery check
                // yields AlarmValue 300, and the per-port flags follow the bytes set above.
                var p = Assert.IsType<WaveflowRTMPulseAlarm>(Wait(() => got));
                Assert.Equal(pulse.Address, p.SensorAddress);
                Assert.Equal(pulse.Clock, p.header.currentRTC.Time);
                ushort value;
                Assert.True(p.IsLowBatteryWarning(out value));
                Assert.Equal(300, value);
                Assert.Equal(new[] { false, true, false, false }, p.TamperDetection);
                Assert.Equal(new[] { true, false, false, false }, p.ResidualLeak);

                got = null;
                s.Modem.PushAlarm(encoder.Address);
                var e = Assert.IsType<WaveflowRTMEncoderAlarm>(Wait(() => got));
                Assert.Equal(encoder.Address, e.SensorAddress);
                // The encoder alarm reports no low battery, and its backflow value is the module's
                // AlarmValue of 3.
                Assert.False(e.IsLowBatteryWarning(out value));
                Assert.True(e.IsBackflow(out value));
                Assert.Equal(3, value);

                got = null;
                // A raw frame made of the pulse address followed by 0x40 0x01 still raises the
                // event as the third call, but with a null alarm.
                s.Modem.Send(0x40, ModemStandIn.Concat(pulse.AddressBytes, new byte[] { 0x40, 0x01 }));
                Assert.True(SpinWait.SpinUntil(() => calls == 3, 5000));
                Assert.Null(got);
            }
            finally
            {
                WaveFlowRTM.Alarm -= handler;
            }
        }
    }

    [Fact]
    public void EachEventReachesASubscriberOnceWhateverTheObjectsAndNoneWhileEventsAreOff()
    {
        using (var s = new StandIn())
        {
            var a = s.Modem.Add(new WaveFlowRtmModule());
            var b = s.Modem.Add(new WaveFlowRtmModule("015000000007"));
            // Two readers exist for two modules, yet each event must reach a subscriber once, not
            // once per reader.
            Rtm(s, a);
            Rtm(s, b);
            var got = new List<string>();
            int raw = 0;
            WaveflowRTMAlarm.AlarmHandler alarm = (sender, e) => got.Add("alarm " + e.SensorAddress);
            BubbleUpEvent.EventHandler bubble = (sender, e) => got.Add("bubble " + e.SensorAddress);
            WavePort.RenvetraEventHandler seen = (sender, e) => raw++;     // after WaveFlowRTM's own handler
            WaveFlowRTM.Alarm += alarm;
            WaveFlowRTM.BubbleUp += bubble;
            WavePort.RadioEvent += seen;
            try
            {
                s.Modem.PushAlarm(a.Address);
                a.SendBubbleUp(s.Modem, 0x05);
                // raw counts every radio event on the port. It confirms each frame arrived even
                // when no WaveFlowRTM event follows.
                Assert.True(SpinWait.SpinUntil(() => raw == 2, 5000));
                // With events off, b's alarm and bubble-up still reach the port, bringing raw to
                // 4, but add nothing to got.
                WaveFlowRTM.EnableEvents = false;
                Assert.False(WaveFlowRTM.EnableEvents);
                s.Modem.PushAlarm(b.Address);
                b.SendBubbleUp(s.Modem, 0x05);
                Assert.True(SpinWait.SpinUntil(() => raw == 4, 5000));
                // Turning events back on makes b's next alarm reach the subscriber.
                WaveFlowRTM.EnableEvents = true;
                s.Modem.PushAlarm(b.Address);
                Assert.True(SpinWait.SpinUntil(() => raw == 5, 5000));
            }
            finally
            {
                // EnableEvents is static, so it is restored here to let later tests start with
                // events on.
                WaveFlowRTM.EnableEvents = true;
                WaveFlowRTM.Alarm -= alarm;
                WaveFlowRTM.BubbleUp -= bubble;
                WavePort.RadioEvent -= seen;
            }
            // Exactly three entries: a's alarm, a's bubble-up, then b's alarm after events were
            // re-enabled.
            Assert.Equal(new[] { "alarm " + a.Address, "bubble " + a.Address, "alarm " + b.Address }, got);
        }
    }

    [Fact]
    public void AnAddressFromAFifteenDigitSerialNumberReachesItsModule()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule("000150000001"));
            m.Indexes = new uint[] { 9, 8, 7, 6 };
            var rtm = new WaveFlowRTM(s.Port);
            // The fifteen-digit serial number is expected to convert to the address of the module
            // added above, so GetIndex reaches it.
            rtm.Address = rtm.GetAddressFromSerialNumber("000018000000001");
            IHeader h; uint[] indexes; string error;
            Assert.True(rtm.GetIndex(out h, out indexes, out error), error);
            Assert.Equal(m.Indexes, indexes);
            // A second serial number checks the conversion against a fixed expected address
            // string.
            Assert.Equal("9c4050000002", rtm.GetAddressFromSerialNumber("400008000000002"));
        }
    }

    [Fact]
    public void ARouteOfOneRepeaterIsSentWithItsCount()
    {
        using (var s = new StandIn())
        {
            var m = s.Modem.Add(new WaveFlowRtmModule());
            m.Indexes = new uint[] { 5, 6, 7, 8 };
            var rtm = Rtm(s, m);
            // A route with one entry is still sent with a count byte.
            rtm.Route = new[] { "011500000001" };
            IHeader h; uint[] indexes; string error;
            Assert.True(rtm.GetIndex(out h, out indexes, out error), error);
            Assert.Equal(m.Indexes, indexes);
            // Radio parameter 7 holds the count 01 followed by the repeater address.
            Assert.Equal("01011500000001", RemoteModule.Hex(s.Modem.RadioParams[7]));
        }
    }
}
