/*
 * Drives the port's SDP requests (initialization, search, change, delete) against the StandIn's
 * modem and checks both the events raised and the modem's SdpNetwork and SdpSettings state. Each
 * test seeds the devices, subscribes with Listen before any request, and after each request calls
 * Wait with the running total of events expected. The events arrive on their own, and Wait fails
 * on any other count. Requests made one after another get consecutive transaction IDs, and events
 * answering the same request share one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class SdpTests
{
    const string Router = "011200000002", Tank = "013a00000001";

    /// <summary>A router in direct reach and a tank behind it, each with its class of device and link quality.</summary>
    static void SeedNetwork(ModemStandIn modem)
    {
        // Router has no Route, so it is in direct reach, while Tank lists Router as its route;
        // Tank's class, RSSI 0x40, Bi 3 and Count 0x0102 are what the search test reads back.
        modem.SdpNetwork[Router] = new SdpDevice { ClassOfDevice = RemoteModule.Bytes("120102030405060708"), Rssi = 0x50, Bi = 2, Count = 7 };
        modem.SdpNetwork[Tank] = new SdpDevice { ClassOfDevice = RemoteModule.Bytes("3a0a0b0c0d0e0f1011"), Route = { Router }, Rssi = 0x40, Bi = 3, Count = 0x0102 };
    }

    static List<SDPEvent> Listen(WavePort port)
    {
        var got = new List<SDPEvent>();
        // Events are added under the same lock that Wait takes, so Wait's copy never sees a
        // half-finished add.
        port.SDPEvents += (sender, e) => { lock (got) got.Add((SDPEvent)e); };
        return got;
    }

    /// <summary>
    /// Polls up to 5 s (50 × 100 ms) for count events, then asserts the exact count, so an extra
    /// event fails too, and returns a copy taken under the lock.
    /// </summary>
    static List<SDPEvent> Wait(List<SDPEvent> got, int count)
    {
        for (int i = 0; i < 50 && got.Count < count; i++)
            Thread.Sleep(100);
        lock (got)
        {
            Assert.Equal(count, got.Count);
            return got.ToList();
        }
    }

    [Fact]
    public void InitializationLocalAndRemoteRaiseSdpInit()
    {
        using (var s = new StandIn())
        {
            SeedNetwork(s.Modem);
            var got = Listen(s.Port);
            string err;
            Assert.True(s.Port.SetSDPInitialization(false, null, 16, 1, 2, 3, 4, 5, 6, 2, 20, 300, "aa0102030405060708", out err), err);
            Assert.True(s.Port.SetSDPInitialization(true, Router, 10, 1, 2, 3, 4, 5, 6, 3, 20, 300, "bb", out err), err);
            var inits = Wait(got, 2).Cast<SDPInit>().ToList();
            Assert.True(inits.All(i => i.Response));
            // Splitting the XML on quotes puts the first attribute value at index 1, here the
            // remote node's address.
            Assert.Equal(Router, inits[1].InnerXml.Split('"')[1]);
            Assert.Equal(inits[0].TransactionID + 1, inits[1].TransactionID);
            // The local settings are the arguments packed in order: 16 becomes 10, the six values
            // take one byte each, 2 becomes 02, and 20 and 300 become two big-endian bytes each,
            // 0014 and 012c. The 9-byte hex string follows unchanged, making 21 bytes in all.
            Assert.Equal("10" + "010203" + "040506" + "02" + "0014" + "012c" + "aa0102030405060708", RemoteModule.Hex(s.Modem.SdpSettings[s.Modem.Address]));
            Assert.Equal("0a", RemoteModule.Hex(s.Modem.SdpSettings[Router]).Substring(0, 2));
        }
    }

    [Fact]
    public void SearchLocalAndRemoteReportTheDevicesTheModemHolds()
    {
        using (var s = new StandIn())
        {
            SeedNetwork(s.Modem);
            // Giving Router 21 bytes of settings, the size of an initialization record, lets the
            // remote search succeed; without them the remote search gives an SDPError, as the next
            // test shows.
            s.Modem.SdpSettings[Router] = new byte[21];
            var got = Listen(s.Port);
            string err;
            Assert.True(s.Port.SetSDPSearch(false, null, out err), err);
            // The local search reports one event for each of the two seeded devices.
            Wait(got, 2);
            Assert.True(s.Port.SetSDPSearch(true, Router, out err), err);
            // Of the three events, the local one for Tank has no Device, and the remote one names
            // Router.
            var found = Wait(got, 3).Cast<SDPSearch>().Where(f => f.RootDevice == Tank).ToList();
            Assert.Equal(2, found.Count);
            Assert.Null(found[0].Device);
            Assert.Equal(Router, found[1].Device);
            foreach (SDPSearch f in found)
            {
                Assert.False(f.SearchStatus);
                Assert.Equal("3a0a0b0c0d0e0f1011", f.ClassOfRootDevice);
                Assert.Equal(new short[] { 0x40, 3, 0x0102 }, new[] { f.LinkQoSRssi, f.LinkQoSBi, f.LinkQoSCount });
                Assert.Equal(Router, f.CSVRoute);
            }
            Assert.Equal(found[0].TransactionID + 1, found[1].TransactionID);
        }
    }

    [Fact]
    public void SearchFailsOnAnEmptyNetworkAndOnAnUninitialisedRemoteNode()
    {
        using (var s = new StandIn())
        {
            var got = Listen(s.Port);
            string err;
            Assert.True(s.Port.SetSDPSearch(false, null, out err), err);
            // On an empty network the single local search event has SearchStatus true, whereas
            // found devices report false.
            Assert.True(((SDPSearch)Wait(got, 1)[0]).SearchStatus);
            SeedNetwork(s.Modem);
            Assert.True(s.Port.SetSDPSearch(true, Router, out err), err);
            Assert.IsType<SDPError>(Wait(got, 2)[1]);
        }
    }

    [Fact]
    public void ChangeNewDeviceThenDeleteItRaiseChangePairingAndUnpairing()
    {
        using (var s = new StandIn())
        {
            SeedNetwork(s.Modem);
            var got = Listen(s.Port);
            string err;
            // A change with Router as pairing device gives two events, a change and a pairing, and
            // marks Tank paired.
            Assert.True(s.Port.SetSDPChangeComInterop(true, false, Tank, 0x45, 4, 0x0203, Router, out err), err);
            Wait(got, 2);
            Assert.True(s.Modem.SdpNetwork[Tank].Paired);
            Assert.True(s.Port.SetSDPDeleteDevice(false, Tank, 0x45, 4, 0x0203, new[] { Router }, out err), err);
            var events = Wait(got, 4);
            Assert.False(s.Modem.SdpNetwork[Tank].Paired);

            Assert.True(((SDPChange)events[0]).ChangeAccepted);
            var pairing = (SDPPairing)events[1];
            Assert.Equal(new[] { Tank, Router, "3a0a0b0c0d0e0f1011", Router }, new[] { pairing.TerminalDevice, pairing.PairingDevice, pairing.TerminalClassOfDevice, pairing.CSVRoute });
            // The pairing carries the RSSI, Bi and Count passed to the call (0x45, 4, 0x0203), not
            // the values seeded for Tank.
            Assert.Equal(new short[] { 0x45, 4, 0x0203 }, new[] { pairing.LinkQoSRssi, pairing.LinkQoSBi, pairing.LinkQoSCount });
            var change = (SDPChange)events[2];
            var unpairing = (SDPUnpairing)events[3];
            Assert.True(change.ChangeAccepted);
            Assert.True(unpairing.UnpairingAccepted);
            Assert.Equal(new[] { Tank, Router, Router }, new[] { unpairing.TerminalDevice, unpairing.UnpairingDevice, unpairing.CSVRoute });
            Assert.Equal(pairing.TransactionID + 1, unpairing.TransactionID);
            // The delete's change event and its unpairing share one transaction ID, one above the
            // pairing's.
            Assert.Equal(unpairing.TransactionID, change.TransactionID);
        }
    }

    [Fact]
    public void ChangeReportsTheReasonLocallyAndFromARemoteTerminal()
    {
        using (var s = new StandIn())
        {
            SeedNetwork(s.Modem);
            var got = Listen(s.Port);
            string err;
            // Tank was never paired, so this delete is refused with reason 2; the change on Router
            // below is refused with reason 2 as well, which reads as No pairing.
            Assert.True(s.Port.SetSDPDeleteDevice(false, Tank, 0, 0, 0, new string[0], out err), err);
            Wait(got, 1);
            Assert.True(s.Port.SetSDPChangeComInterop(false, true, Router, 0, 0, 0, null, out err), err);
            Wait(got, 2);
            // This request is accepted with reason 0 and adds a fourth event after the three
            // changes: a pairing of Router with the modem itself.
            Assert.True(s.Port.SetSDPChangeComInterop(true, true, Router, 0x30, 1, 5, null, out err), err);
            var events = Wait(got, 4);
            var changes = events.Take(3).Cast<SDPChange>().ToList();
            Assert.Equal(new short[] { 2, 2, 0 }, changes.Select(c => c.Reason));
            var routed = (SDPPairing)events[3];   // the remote node's pairing, announced by routing
            Assert.Equal(new[] { Router, s.Modem.Address }, new[] { routed.TerminalDevice, routed.PairingDevice });
            Assert.Equal("No pairing", changes[1].GetReason);
            Assert.True(changes[2].ChangeAccepted);
            Assert.Equal(changes[1].TransactionID + 1, changes[2].TransactionID);
            Assert.True(s.Modem.SdpNetwork[Router].Paired);
        }
    }

    [Fact]
    public void EventsReachTheComQueueInOrderWithTheirXml()
    {
        using (var s = new StandIn())
        {
            // An empty SdpDevice for Tank is enough for the local search to report it.
            s.Modem.SdpNetwork[Tank] = new SdpDevice();
            s.Port.InitComInteropSDPEvents(10);
            var got = Listen(s.Port);
            string err;
            Assert.True(s.Port.SetSDPSearch(false, null, out err), err);
            Wait(got, 1);
            bool thrown = false;
            // RadioEvent is reached through the type and so is static; this throwing handler is
            // removed in the finally block so it cannot reach other tests.
            WavePort.RenvetraEventHandler faulty = (sender, e) => { thrown = true; throw new InvalidOperationException(); };
            WavePort.RadioEvent += faulty;
            try
            {
                // No settings or device are held for this address, so the remote search ends in an
                // error event. The alarm raised right after fires a radio event whose handler
                // throws, and the queue must still hold both SDP events in order.
                Assert.True(s.Port.SetSDPSearch(true, "011200000099", out err), err);
                new WaveFlowRtmModule().RaiseAlarm(s.Modem);   // right behind the event, and its subscriber throws
                // Waits up to 5 s for the throwing handler to run, then 300 ms more before the
                // events are counted.
                for (int i = 0; i < 50 && !thrown; i++)
                    Thread.Sleep(100);
                Thread.Sleep(300);
            }
            finally
            {
                WavePort.RadioEvent -= faulty;
            }
            Wait(got, 2);
            var queue = new List<string>();
            bool next;
            do
            {
                string type;
                // Each call gives one queued event with its type name, and next tells whether more
                // remain, so the loop drains the queue.
                ISDPEvent evt = s.Port.GetSDPEvent(out type, out next);
                queue.Add(type + " " + evt.InnerXml);
            } while (next);
            Assert.Equal(2, queue.Count);
            Assert.StartsWith("Renvetra.SDPSearch <SDPSearch TransactionID=", queue[0]);
            Assert.Contains("RootDevice=\"" + Tank + "\"", queue[0]);
            // The failed remote search arrives as a plain SDPEvent whose XML is only the error
            // text.
            Assert.Equal("Renvetra.SDPEvent radio communication error", queue[1]);
        }
    }
}
