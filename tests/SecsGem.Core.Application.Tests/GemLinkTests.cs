/*
 * Drives the GEM link as the tool runtime would: operation keys go through TestHost.Gem, settings
 * go through OP.DoOperation, and the Driver simulates host connects and disconnects. Each test
 * then checks the control state, link options, published data and the messages the host side
 * receives. All tests share one application, driver and spool. So each test starts with
 * OnlineRemote and puts back, in a finally block, any settings, spooling or control state it
 * changed; anything left changed would carry into the next test. HostSide.Expect skips unrelated
 * messages, and EventRecorder captures EV notifications only between its construction and Dispose.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using SecsGem.Core.EnumData;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using SecsGem.Hsms.Core.Spooling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static SecsGem.Core.Application.Tests.HostSide;
using static SecsGem.Core.Application.Tests.TestHost;

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// The GEM link jobs: communication, control state, status variables, settings, notifications
    /// and spooling, driven as the tool runtime drives them.
    /// </summary>
    public class GemLinkTests
    {
        [Fact]
        public void StartAndStopMapLinkStatesToControlStates()
        {
            // Every test starts from ONLINE_REMOTE on a selected link because the application and
            // driver are shared between tests.
            OnlineRemote();
            var seen = new List<string>();
            // Each entry pairs the new communication state with the control state at that moment,
            // so the order of both transitions can be asserted together.
            EventHandler<CommunicationState> record = (sender, state) => seen.Add(state + ":" + App.ControlState);
            App.OnCommunicationStateChanged += record;
            try
            {
                // Stopping comms stops the driver and drops the control state to EQU_OFFLINE.
                TestHost.Gem(SecsGemKeys.StopModuleComms);
                Assert.False(Driver.IsRunning);
                Assert.Equal(ControlState.EQU_OFFLINE, App.ControlState);

                // After a start the control state stays UNKNOWN until a host connects.
                TestHost.Gem(SecsGemKeys.StartModuleComms);
                Assert.Equal(ControlState.UNKNOWN, App.ControlState);
                // T3 is in milliseconds: the setting of 45 that the next test restores becomes
                // 45000.
                Assert.Equal(45000, Driver.Options.T3);
                Assert.Equal(5000, Driver.Options.Port);
                Driver.HostConnect();
                // One connect passes through three states: NOT_CONNECTED while attempting online,
                // Connected with the state unknown, and SELECTED in EQU_OFFLINE.
                Assert.Equal(new[] { "NOT_CONNECTED:ATTEMPT_ONLINE", "Connected:UNKNOWN", "SELECTED:EQU_OFFLINE" }, seen);

                Driver.HostDisconnect();
                Assert.Equal(ControlState.ATTEMPT_ONLINE, App.ControlState);
                // After a disconnect the equipment status variable publishes NOT_CONNECTED.
                Assert.Equal("NOT_CONNECTED", DATA.Poll(SecsGemKeys.EqupmentStatus));
                Driver.HostConnect();
                // The second connect adds the same three entries after the first three, so a
                // reconnect takes the same path as the first connect.
                Assert.Equal(new[] { "NOT_CONNECTED:ATTEMPT_ONLINE", "Connected:UNKNOWN", "SELECTED:EQU_OFFLINE" }, seen.Skip(3));
            }
            finally
            {
                // The handler is removed before OnlineRemote so that the restore's transitions are
                // not recorded and the handler does not outlive the test.
                App.OnCommunicationStateChanged -= record;
                OnlineRemote();
            }
        }

        [Fact]
        public void LinkSettingsChangedAtRuntimeApplyOnTheNextStart()
        {
            OnlineRemote();
            try
            {
                // Settings written while the link runs are read only when communication restarts,
                // which Reconnect does.
                Setting(SecsGemKeys.T3, "30");
                Setting(SecsGemKeys.SessionId, "7");
                Setting(SecsGemKeys.WaitForLocalMode, "1");
                Setting(SecsGemKeys.HostInitOfflineEnable, "0");
                TestHost.Gem(SecsGemKeys.EnableSpooling);
                Reconnect();

                // A T3 of 30 seconds gives 30000 ms.
                Assert.Equal(30000, Driver.Options.T3);
                Assert.Equal((ushort)7, Driver.SessionId);
                // SELECTED makes the online attempt; without host-initiated offline it resolves local.
                Assert.Equal(ControlState.ONLINE_LOCAL, App.ControlState);
                // Enabling spooling before the restart does not leave the spool active once the
                // link is selected.
                Assert.False(SpoolingManager.Instance.IsActive);
            }
            finally
            {
                // Puts back the values the other tests assume, then reconnects so they take
                // effect.
                Setting(SecsGemKeys.T3, "45");
                Setting(SecsGemKeys.SessionId, "0");
                Setting(SecsGemKeys.WaitForLocalMode, "0");
                Setting(SecsGemKeys.HostInitOfflineEnable, "1");
                TestHost.Gem(SecsGemKeys.DisableSpooling);
                Reconnect();
                OnlineRemote();
            }
        }

        [Fact]
        public void OperatorCommandsSetTheControlStateAndNotifyIt()
        {
            OnlineRemote();
            // Only ControlState* and EquipmentOFFLINE notifications are kept; each entry ends with
            // the ControlState value from the notification data.
            using (var events = new EventRecorder(name => name.StartsWith("ControlState") || name == "EquipmentOFFLINE"))
            {
                try
                {
                    TestHost.Gem(SecsGemKeys.SetOffline);
                    Assert.Equal(ControlState.EQU_OFFLINE, App.ControlState);
                    TestHost.Gem(SecsGemKeys.SetOnlineRemote);
                    // From EQU_OFFLINE, SetOnlineRemote then SetOnlineLocal produce a REMOTE entry
                    // (5) and then a LOCAL entry (4).
                    TestHost.Gem(SecsGemKeys.SetOnlineLocal);
                    Assert.Equal(ControlState.ONLINE_LOCAL, App.ControlState);
                    TestHost.Gem(SecsGemKeys.SetRemote);
                    Assert.Equal(ControlState.ONLINE_REMOTE, App.ControlState);
                    // The OFFLINE entry carries 1, and the final SetRemote adds a second REMOTE
                    // entry with 5.
                    Assert.Equal(new[] { "EquipmentOFFLINE:1", "ControlStateREMOTE:5", "ControlStateLOCAL:4", "ControlStateREMOTE:5" }, events.Seen);
                }
                finally
                {
                    OnlineRemote();
                }
            }
        }

        [Fact]
        public void AttemptOnlineInEquipmentOfflineGoesThroughOnlyOnceTheOperatorAsks()
        {
            OnlineRemote();
            try
            {
                TestHost.Gem(SecsGemKeys.SetOffline);
                // In EQU_OFFLINE an online attempt from the driver alone leaves the state
                // unchanged.
                Driver.Online();
                Assert.Equal(ControlState.EQU_OFFLINE, App.ControlState);

                // The operator's SetRemote moves the state to ONLINE_REMOTE.
                TestHost.Gem(SecsGemKeys.SetRemote);
                Assert.Equal(ControlState.ONLINE_REMOTE, App.ControlState);
                // The request is used up: the next attempt in EQU_OFFLINE is ignored again.
                TestHost.Gem(SecsGemKeys.SetOffline);
                Driver.Online();
                Assert.Equal(ControlState.EQU_OFFLINE, App.ControlState);

                TestHost.Gem(SecsGemKeys.SetOnlineLocal);
                // After SetOnlineLocal in EQU_OFFLINE, the next online attempt ends in
                // ONLINE_REMOTE.
                Driver.Online();
                Assert.Equal(ControlState.ONLINE_REMOTE, App.ControlState);
            }
            finally
            {
                OnlineRemote();
            }
        }

        [Fact]
        public void HostMessagesOutsideOnlineRemoteReachNoAnalyser()
        {
            OnlineRemote();
            try
            {
                TestHost.Gem(SecsGemKeys.SetOnlineLocal);
                // While ONLINE_LOCAL, Send returns false and no S1F2 arrives within 300 ms.
                Assert.False(Send(1, 1, new ListItem()));
                Assert.Null(Expect(1, 2, 300));
            }
            finally
            {
                OnlineRemote();
            }
        }

        [Fact]
        public void StatusVariablesArePolledAndLinkStatesPublished()
        {
            OnlineRemote();
            try
            {
                TestHost.Gem(SecsGemKeys.SetOnlineLocal);
                // Polling returns the link state as text, the control state by name and the
                // control state as its number, 4 for ONLINE_LOCAL.
                Assert.Equal("SELECTED", DATA.Poll(SecsGemKeys.EqupmentStatus));
                Assert.Equal("ONLINE_LOCAL", DATA.Poll(SecsGemKeys.CurrentControlState));
                Assert.Equal(4, DATA.Poll(SecsGemKeys.ControlState));

                Thread.Sleep(500);
                App.NotifyEvent("ControlStateChanged", null, null);
                // Data[2][0][1] is the value list of the first report: item 0 is a clock and item
                // 1 is the control state.
                var values = Expect(6, 11).Data[2][0][1];
                // The clock has 16 digits in yyyyMMddHHmmssff form, ending in hundredths of a
                // second.
                var clock = DateTime.ParseExact(values[0].GetString(), "yyyyMMddHHmmssff", CultureInfo.InvariantCulture);
                // The clock must lie between one second ahead of and five seconds behind local
                // time.
                Assert.InRange((DateTime.Now - clock).TotalSeconds, -1, 5);
                Assert.Equal("4", values[1].GetValue());
            }
            finally
            {
                OnlineRemote();
            }
        }

        [Fact]
        public void SettingsReachTheStoreAndConstantsTheGemFile()
        {
            OnlineRemote();
            // Console output is captured to see the message for an unknown key; the writer is put
            // back at once, and again in finally in case an assertion throws first.
            var console = Console.Out;
            var log = new StringWriter();
            try
            {
                Setting(SecsGemKeys.T7, "12");
                Assert.Equal(12, SC.GetValue<int>(SecsGemKeys.T7));
                Console.SetOut(TextWriter.Synchronized(log));
                // An unknown key still makes the operation return true, adds nothing to SC and
                // writes its quoted name to the console.
                Assert.True(Setting("No.Such.Setting", "1"));
                Console.SetOut(console);
                Assert.Contains("'No.Such.Setting'", log.ToString());
                Assert.False(SC.ContainsItem("No.Such.Setting"));

                // SetEquipmentConstant writes the file at GemPath, whose EquipmentConstants
                // elements are read here by LogicalName into Value.
                OP.DoOperation(SecsGemKeys.SetEquipmentConstant, SecsGemKeys.T7, 12);
                var saved = XDocument.Load(GemPath).Root.Element("EquipmentConstants").Elements()
                    .ToDictionary(e => (string)e.Attribute("LogicalName"), e => (string)e.Attribute("Value"));
                Assert.Equal("12", saved[SecsGemKeys.T7]);
                // gem.xml holds no values: the others come from sc.xml at start.
                Assert.Equal("5000", saved[SecsGemKeys.Port]);
            }
            finally
            {
                Console.SetOut(console);
                // T7 is put back both in the store and in the gem file.
                Setting(SecsGemKeys.T7, "10");
                OP.DoOperation(SecsGemKeys.SetEquipmentConstant, SecsGemKeys.T7, 10);
            }
        }

        [Fact]
        public void NotificationsCarryTheGivenValues()
        {
            OnlineRemote();
            // A fresh job id keeps reports left over from other tests from matching.
            string job = "PJ-" + Guid.NewGuid().ToString("N");

            // Values from both dictionaries reach the report: after its first item the value list
            // holds the job id, then R-6 from the object dictionary.
            App.NotifyEvent("ProcessJobEvent", new Dictionary<string, string> { { "ProcessJobID", job } }, new Dictionary<string, object> { { "RecipeID", "R-6" } });
            var report = Expect(6, 11).Data;
            Assert.Equal("200", report[1].GetValue());
            Assert.Equal("200", report[2][0][0].GetValue());
            Assert.Equal(new[] { job, "R-6" }, report[2][0][1].DataItems.Skip(1).Select(v => v.GetString()));

            App.NotifyAlarm("EquipmentAlarm", null, null);
            var alarm = Expect(5, 1).Data;
            // The alarm S5F1 is checked as three items in order.
            Assert.Equal(new[] { "128", "1", "Equipment alarm" }, alarm.DataItems.Select(v => v.GetValue()));

            App.NotifyProcessJob(job, "ProcessJobEvent", new Dictionary<string, string> { { "ProcessJobID", job }, { "RecipeID", "R-9" } }, null);
            // S16F9 has four items, and the third is the job id.
            var jobEvent = Expect(16, 9).Data;
            Assert.Equal(4, jobEvent.Count());
            Assert.Equal("200", jobEvent[0].GetValue());
            Assert.Equal(job, jobEvent[2].GetString());
            // The fourth item is a list of pairs named 1001, 2001 and 2002; after the first pair,
            // the values are the job id and the recipe.
            Assert.Equal(new[] { "1001", "2001", "2002" }, jobEvent[3].DataItems.Select(pair => pair[0].GetValue()));
            Assert.Equal(new[] { job, "R-9" }, jobEvent[3].DataItems.Skip(1).Select(pair => pair[1].GetString()));

            // A recipe passed in the object dictionary instead of the string one lands in the same
            // pair.
            App.NotifyProcessJob(job, "ProcessJobEvent", new Dictionary<string, string> { { "ProcessJobID", job } }, new Dictionary<string, object> { { "RecipeID", "R-10" } });
            Assert.Equal(new[] { job, "R-10" }, Expect(16, 9).Data[3].DataItems.Skip(1).Select(pair => pair[1].GetString()));
        }

        [Fact]
        public void SpooledMessagesReachTheHostWhenItAsks()
        {
            OnlineRemote();
            try
            {
                TestHost.Gem(SecsGemKeys.EnableSpooling);
                // The alarm is raised while the link is unselected and kept in the spool; S6F23
                // with 0 brings the spooled S5F1, and S6F24 then answers 0.
                SpoolAlarm();
                Assert.True(Send(6, 23, new ByteItem(0)));
                Assert.NotNull(Expect(5, 1));
                Assert.Equal("0", Expect(6, 24).Data.GetValue());

                // A reselect sets the spool inactive; spooling stays enabled for the next link drop.
                Setting(SecsGemKeys.WaitForLocalMode, "1");
                Reconnect();
                // After the link drops, the alarm is spooled again because spooling is still
                // enabled; once the link is reselected, S6F23 delivers it.
                Driver.HostDisconnect();
                App.NotifyAlarm("EquipmentAlarm", null, null);
                OnlineRemote();
                Assert.True(Send(6, 23, new ByteItem(0)));
                Assert.NotNull(Expect(5, 1));
            }
            finally
            {
                // Settings are put back before spooling is disabled and the spool purged, so no
                // spooled message reaches a later test.
                Setting(SecsGemKeys.WaitForLocalMode, "0");
                Reconnect();
                OnlineRemote();
                TestHost.Gem(SecsGemKeys.DisableSpooling);
                SpoolingManager.Instance.Purge();
            }
        }

        [Fact]
        public void PurgedOrUnspooledMessagesAreNotTransmitted()
        {
            OnlineRemote();
            try
            {
                TestHost.Gem(SecsGemKeys.EnableSpooling);
                SpoolAlarm();
                // A request with 1 purges the spool and is answered 0; the transmit request that
                // follows finds nothing and is answered 2 with no S5F1.
                Send(6, 23, new ByteItem(1));
                Assert.Equal("0", Expect(6, 24).Data.GetValue());
                Send(6, 23, new ByteItem(0));
                Assert.Equal("2", Expect(6, 24).Data.GetValue());

                // With spooling disabled, the alarm raised while unselected is not kept, so the
                // transmit request again gets 2.
                TestHost.Gem(SecsGemKeys.DisableSpooling);
                SpoolAlarm();
                Send(6, 23, new ByteItem(0));
                Assert.Equal("2", Expect(6, 24).Data.GetValue());
            }
            finally
            {
                TestHost.Gem(SecsGemKeys.DisableSpooling);
                SpoolingManager.Instance.Purge();
            }
        }

        /// <summary>
        /// The key is passed as the argument of the module data variable operation; the result is
        /// true even for an unknown key, as one test asserts.
        /// </summary>
        private static bool Setting(string key, string value)
        {
            return OP.DoOperation("MODULE" + SecsGemKeys.ModuleDataVariable, key, value);
        }

        /// <summary>
        /// Restarting makes changed settings take effect, then the host connects; the control state
        /// afterwards depends on those settings, so callers add OnlineRemote where they need it.
        /// </summary>
        private static void Reconnect()
        {
            TestHost.Gem(SecsGemKeys.StopModuleComms);
            TestHost.Gem(SecsGemKeys.StartModuleComms);
            Driver.HostConnect();
        }

        /// <summary>
        /// Raises an alarm while the link runs unselected, then lets the host select it again.
        /// </summary>
        private static void SpoolAlarm()
        {
            // A restart without HostConnect leaves the link unselected, so the alarm is spooled or
            // not depending on the spooling setting.
            TestHost.Gem(SecsGemKeys.StopModuleComms);
            TestHost.Gem(SecsGemKeys.StartModuleComms);
            App.NotifyAlarm("EquipmentAlarm", null, null);
            OnlineRemote();
        }
    }

    /// <summary>
    /// What the host side sees: the equipment's messages by stream and function.
    /// </summary>
    internal static class HostSide
    {
        /// <summary>
        /// The next message of that stream and function, skipping others; null after the timeout.
        /// </summary>
        public static SecsMessage Expect(byte stream, byte function, int timeoutMs = 2000)
        {
            // Each Receive gets only the time left from one overall budget, so skipped messages do
            // not extend the wait. For example, with 2000 ms and a skipped message at 1500 ms, the
            // next Receive waits 500 ms. Math.Max keeps the wait from going negative.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var message = TestHost.Receive(Math.Max(0, timeoutMs - (int)watch.ElapsedMilliseconds));
                // A null from Receive ends the loop and is returned as the timeout result.
                if (message == null || (message.Header.Stream == stream && message.Header.Function == function))
                    return message;
            }
        }
    }

    /// <summary>
    /// Records the EV notifications whose name passes the filter, as "name:control state" for
    /// control-state data and "name:text" otherwise.
    /// </summary>
    internal sealed class EventRecorder : IDisposable
    {
        private readonly Func<string, bool> _filter;

        public EventRecorder(Func<string, bool> filter)
        {
            _filter = filter;
            // The recorder subscribes in its constructor and records until Dispose detaches it.
            EV.Notified += OnNotified;
        }

        public List<string> Seen { get; } = new List<string>();

        private void OnNotified(string name, object data)
        {
            if (!_filter(name))
                return;
            // Additions are made under a lock on the list itself.
            lock (Seen)
                Seen.Add(name + ":" + (data is IDictionary<string, object> values ? values[SecsGemKeys.ControlState] : data));
        }

        public void Dispose()
        {
            EV.Notified -= OnNotified;
        }
    }
}
