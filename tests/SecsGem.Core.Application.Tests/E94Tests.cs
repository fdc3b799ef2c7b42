/*
 * Exercises E94 control job handling end to end through a simulated host: jobs are created with
 * S14F9, commanded with S16F27, and driven by tool reports sent through OP.DoOperation. Each test
 * checks three things: the host's reply codes and texts, the event notifications gathered in
 * _events, and the calls recorded in TestHost.Command.Calls. Because state changes arrive
 * asynchronously, most checks poll with TestHost.WaitUntil. Every test starts online remote, uses
 * its own job and carrier ids, and restores the equipment in a finally block via CleanUp so the
 * next test finds an empty queue and a free port 2.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;
using MECF.Framework.Common.FAServices.E40s;
using MECF.Framework.Common.FAServices.E94s;
using MECF.Framework.Common.Jobs;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.E94.Model;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// E94 control jobs: created by the host (S14F9), selected from the queue, started, commanded
    /// (S16F27) and driven by the tool's reports. Carriers are played on load port 2 only.
    /// </summary>
    public class E94Tests : IDisposable
    {
        /// <summary>
        /// CTLJOBCMD codes sent as the single byte of S16F27; a value outside 1 to 7 (see the test
        /// that sends 9) is refused as unsupported.
        /// </summary>
        private const byte Start = 1, Pause = 2, Resume = 3, Cancel = 4, Deselect = 5, Stop = 6, Abort = 7;

        /// <summary>
        /// Entries have the form "EventName ControlJobId". Every read and write takes a lock on the
        /// list itself.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public E94Tests()
        {
            // xUnit builds a new instance per test, so each test collects only the notifications
            // raised during its own run.
            EV.Notified += OnNotified;
        }

        public void Dispose()
        {
            // EV.Notified is static, so a handler left attached would keep filling the list of a
            // finished test.
            EV.Notified -= OnNotified;
        }

        [Fact]
        public void HostControlJobIsSelectedStartsOnItsOwnAndFollowsCommands()
        {
            TestHost.OnlineRemote();
            try
            {
                // The carrier must be verified on port 2 first, otherwise the automatic start
                // cannot succeed and the job stays Selected.
                VerifyCarrier("E94C1");
                // The first element of the reply's second item holds the acceptance flag, compared
                // here as the text "True".
                Assert.Equal("True", TestHost.CreateProcessJob("E94PJ1", "E94C1", 1).Data.DataItems[1].DataItems[0].GetValue());
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "E94PJ1", EnumProcessJobState.SETTING_UP);

                // StMethod is true, so the job starts without a Start command; (0, "") means
                // OBJACK 0 with no error entries.
                Assert.Equal((0, ""), Ack(Reply(14, 9, ControlJob("E94CJ1", true, new[] { "E94C1" }, "E94PJ1"))));
                // With a single carrier, the inner job reuses the control job id unchanged;
                // compare the suffixed ids created for two carriers.
                Assert.Contains("CreateControlJob E94CJ1 E94C1 E94PJ1", Calls());
                Assert.Contains("UpdateControlJobModule E94CJ1 LP2", Calls());
                // Selection, execution and the state change are asynchronous, so all three are
                // polled together.
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobSelected E94CJ1") && Has("ControlJobExecuting E94CJ1") && State("E94CJ1") == E94ControlJobState.Executing));
                Assert.Contains("StartControlJob E94CJ1", Calls());

                // Start is refused once the job is already executing, and the refusal carries this
                // exact text.
                Assert.Equal((false, "ControlJob E94CJ1 Current State Executing, Can Not Start!"), Command("E94CJ1", Start));
                Assert.Equal((true, ""), Command("E94CJ1", Pause));
                Assert.True(TestHost.WaitUntil(() => State("E94CJ1") == E94ControlJobState.Paused));
                Assert.Equal((true, ""), Command("E94CJ1", Resume));
                Assert.True(TestHost.WaitUntil(() => State("E94CJ1") == E94ControlJobState.Executing));
                // Stop does not end as Completed: it leads to a ControlJobAborted event and the
                // removal of the process job and control job.
                Assert.Equal((true, ""), Command("E94CJ1", Stop));
                Assert.Contains("PauseControlJob E94CJ1", Calls());
                Assert.Contains("ResumeControlJob E94CJ1", Calls());
                Assert.Contains("StopControlJob E94CJ1", Calls());
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobAborted E94CJ1")));
                Assert.False(E40ProcessJobManager.Instance.IsContained("E94PJ1"));
                Assert.True(TestHost.WaitUntil(() => !E94ControlJobManager.Instance.IsControlJobExist("E94CJ1")));
            }
            finally
            {
                // Runs even when an assertion fails, so port 2 is emptied and no job stays queued.
                CleanUp("E94C1", new[] { "E94CJ1" }, "E94PJ1");
            }
        }

        [Fact]
        public void ToolReportsSetTheTimesAndCarrierStateAndCompleteTheControlJob()
        {
            TestHost.OnlineRemote();
            try
            {
                VerifyCarrier("E94C2");
                TestHost.CreateProcessJob("E94PJ2", "E94C2", 1);
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "E94PJ2", EnumProcessJobState.SETTING_UP);
                // StMethod is false, so the job waits in WaitingForStart until the host sends
                // Start.
                Assert.Equal((0, ""), Ack(Reply(14, 9, ControlJob("E94CJ2", false, new[] { "E94C2" }, "E94PJ2"))));
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobWaitingForStart E94CJ2") && State("E94CJ2") == E94ControlJobState.WaitingForStart));
                Assert.Equal((true, ""), Command("E94CJ2", Start));
                Assert.True(TestHost.WaitUntil(() => State("E94CJ2") == E94ControlJobState.Executing));

                var job = E94ControlJobManager.Instance.GetE94ControlJob("E94CJ2");
                // The tool's Executing report sets StartTime and moves the carrier to InProcess;
                // the second identical report must keep the first time.
                OP.DoOperation(SecsGemKeys.ControlJobStateChanged, "E94CJ2", EnumControlJobState.Executing);
                DateTime started = job.StartTime;
                Assert.NotEqual(default(DateTime), started);
                Assert.Equal(E87ProcessState.InProcess, E87CarrierManager.Instance.GetCarrier("E94C2").ProcessState);
                OP.DoOperation(SecsGemKeys.ControlJobStateChanged, "E94CJ2", EnumControlJobState.Executing);
                Assert.Equal(started, job.StartTime);

                // The tool paused the inner job itself, so only the control job follows.
                OP.DoOperation(FADefinitions.OP_SECS_PAUSE_SERVICE_NAME, "E94CJ2");
                Assert.True(TestHost.WaitUntil(() => State("E94CJ2") == E94ControlJobState.Paused));
                // The pause came from the tool, so no PauseControlJob call is made on the inner
                // job.
                Assert.DoesNotContain("PauseControlJob E94CJ2", Calls());
                OP.DoOperation(FADefinitions.OP_SECS_RESUME_SERVICE_NAME, "E94CJ2");
                Assert.True(TestHost.WaitUntil(() => State("E94CJ2") == E94ControlJobState.Executing));

                // DATA.Poll returns the FA view of all control jobs; CarrierIds is a single string
                // here because there is one carrier.
                var faJob = ((List<FAControlJob>)DATA.Poll(FADefinitions.E94_CONTROLJOB_SERVICE_NAME)).Single(j => j.ObjectId == "E94CJ2");
                Assert.Equal(("Executing", "E94C2", false, started), (faJob.ControlState, faJob.CarrierIds, faJob.StartMethod, faJob.StartTime));
                var faProcessJob = ((List<FAProcessJob>)DATA.Poll(FADefinitions.E40_PROCESSJOB_SERVICE_NAME)).Single(j => j.ObjectId == "E94PJ2");
                // The process job still reads SETTING_UP even though its control job is executing.
                Assert.Equal(("E94C2", "Recipe1", "SETTING_UP"), (faProcessJob.CarrierId, faProcessJob.RecID, faProcessJob.ProcessState));

                // A Completed report raises ControlJobCompleted, sets CompleteTime, marks the
                // carrier ProcessComplete and removes the job from the FA list.
                OP.DoOperation(SecsGemKeys.ControlJobStateChanged, "E94CJ2", EnumControlJobState.Completed);
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobCompleted E94CJ2")));
                Assert.NotEqual(default(DateTime), job.CompleteTime);
                Assert.Equal(E87ProcessState.ProcessComplete, E87CarrierManager.Instance.GetCarrier("E94C2").ProcessState);
                Assert.True(TestHost.WaitUntil(() => !((List<FAControlJob>)DATA.Poll(FADefinitions.E94_CONTROLJOB_SERVICE_NAME)).Any(j => j.ObjectId == "E94CJ2")));
            }
            finally
            {
                CleanUp("E94C2", new[] { "E94CJ2" }, "E94PJ2");
            }
        }

        [Fact]
        public void CreateIsRefusedWithTheReasonAndMakesOneInnerJobPerCarrier()
        {
            TestHost.OnlineRemote();
            try
            {
                // No carriers are played here, so none of this test's jobs can actually start.
                TestHost.CreateProcessJob("E94PJ3a", "E94C3a", 1);
                TestHost.CreateProcessJob("E94PJ3b", "E94C3b", 1);
                var noStMethod = ControlJob("E94CJ3", false, new[] { "E94C3a" }, "E94PJ3a");
                // The attributes are built in a fixed order (ObjID, InSpec, OutSpec, ProcSpec,
                // ProcOrder, StMethod), so index 5 of the attribute list is the StMethod pair.
                noStMethod.DataItems[2].DataItems.RemoveAt(5);
                Assert.Equal((1, "Attribute Error, lsk StMethod."), Ack(Reply(14, 9, noStMethod)));
                // An unknown process job id is refused by name; the id E94PJ3x is never created.
                Assert.Equal((1, "The control job: E94CJ3 process job id E94PJ3x not exist."), Ack(Reply(14, 9, ControlJob("E94CJ3", false, new[] { "E94C3a" }, "E94PJ3x"))));
                // In manual mode creation is refused even though the request is valid.
                TestHost.Command.Auto = false;
                Assert.Equal((1, "not in auto mode"), Ack(Reply(14, 9, ControlJob("E94CJ3", false, new[] { "E94C3a" }, "E94PJ3a"))));
                TestHost.Command.Auto = true;
                // None of the three refusals above left a job behind.
                Assert.False(E94ControlJobManager.Instance.IsControlJobExist("E94CJ3"));

                // Carriers and process jobs pair by position, so E94C3a goes with E94PJ3a and
                // E94C3b with E94PJ3b, each inner job named "E94CJ3-carrier".
                Assert.Equal((0, ""), Ack(Reply(14, 9, ControlJob("E94CJ3", false, new[] { "E94C3a", "E94C3b" }, "E94PJ3a", "E94PJ3b"))));
                Assert.Contains("CreateControlJob E94CJ3-E94C3a E94C3a E94PJ3a", Calls());
                Assert.Contains("CreateControlJob E94CJ3-E94C3b E94C3b E94PJ3b", Calls());
                // The carrier E94C4 is unused, so only the duplicate id causes this refusal.
                Assert.Equal((1, "The control job id E94CJ3 is duplicated"), Ack(Reply(14, 9, ControlJob("E94CJ3", false, new[] { "E94C4" }, "E94PJ3a"))));
                // This id is new, so the refusal comes only from E94C3b already belonging to
                // E94CJ3.
                Assert.Equal((1, "Carrier id E94C3b has assigned to a control job."), Ack(Reply(14, 9, ControlJob("E94CJ4", false, new[] { "E94C3b" }, "E94PJ3b"))));

                Assert.True(TestHost.WaitUntil(() => Has("ControlJobWaitingForStart E94CJ3") && State("E94CJ3") == E94ControlJobState.WaitingForStart));
                // Aborting the control job reaches each inner job; the check names the second one.
                Assert.Equal((true, ""), Command("E94CJ3", Abort));
                Assert.Contains("AbortControlJob E94CJ3-E94C3b", Calls());
                Assert.False(E40ProcessJobManager.Instance.IsContained("E94PJ3a") || E40ProcessJobManager.Instance.IsContained("E94PJ3b"));
                Assert.True(TestHost.WaitUntil(() => !E94ControlJobManager.Instance.IsControlJobExist("E94CJ3")));
            }
            finally
            {
                // Restores auto mode in case an assertion failed while it was switched off, which
                // would otherwise refuse creations in later tests.
                TestHost.Command.Auto = true;
                // A null carrier id skips the port unload because no carrier was placed.
                CleanUp(null, new[] { "E94CJ3", "E94CJ4" }, "E94PJ3a", "E94PJ3b");
            }
        }

        [Fact]
        public void CommandsAreRefusedOutsideTheirStateWithTheReason()
        {
            TestHost.OnlineRemote();
            try
            {
                TestHost.CreateProcessJob("E94PJ5", "E94C5", 1);
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "E94PJ5", EnumProcessJobState.SETTING_UP);
                // The reply is not checked; the wait below proves the job was created.
                Reply(14, 9, ControlJob("E94CJ5", false, new[] { "E94C5" }, "E94PJ5"));
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobWaitingForStart E94CJ5") && State("E94CJ5") == E94ControlJobState.WaitingForStart));

                // The S16F27 path and StartJob on the service report an unknown id with different
                // texts.
                Assert.Equal((false, "Can not find specified ObjId:E94CJ-none"), Command("E94CJ-none", Start));
                Assert.False(E94ControlJobService.Instance.StartJob("E94CJ-none", out string reason));
                Assert.Equal("Can not find the control job E94CJ-none,please try again!", reason);
                Assert.Equal((false, "Can not support specifiedPrJobCmd:9"), Command("E94CJ5", 9));
                // E94C5 was never played onto a port, so Start fails on the missing carrier.
                Assert.Equal((false, "Start control job Abnormal: E94C5 does not exist"), Command("E94CJ5", Start));
                // The refusal text names the state the command needs: Pause and Stop both name
                // Executing, and Resume names Paused.
                Assert.Equal((false, "ControlJob E94CJ5 Current State WaitingForStart, So Can Not Operation Executing!"), Command("E94CJ5", Pause));
                Assert.Equal((false, "ControlJob E94CJ5 Current State WaitingForStart, So Can Not Operation Paused!"), Command("E94CJ5", Resume));
                Assert.Equal((false, "ControlJob E94CJ5 Current State WaitingForStart, So Can Not Operation Executing!"), Command("E94CJ5", Stop));
                Assert.Equal((false, "Can not perform cancel operation, control job E94CJ5 is WaitingForStart."), Command("E94CJ5", Cancel));
                Assert.Equal((false, "Can not proceed da, control job E94CJ5, state WaitingForStart"), Command("E94CJ5", Deselect));

                // The tool's stop needs an executing job; its abort is not sent back to the inner job.
                OP.DoOperation(FADefinitions.OP_SECS_STOP_SERVICE_NAME, "E94CJ5");
                Assert.Equal(E94ControlJobState.WaitingForStart, State("E94CJ5"));
                OP.DoOperation(FADefinitions.OP_SECS_ABORT_SERVICE_NAME, "E94CJ5");
                // The tool's abort ends with a ControlJobMap event and removes the process job,
                // without an AbortControlJob call on the inner job.
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobMap E94CJ5")));
                Assert.DoesNotContain("AbortControlJob E94CJ5", Calls());
                Assert.False(E40ProcessJobManager.Instance.IsContained("E94PJ5"));
                Assert.True(TestHost.WaitUntil(() => !E94ControlJobManager.Instance.IsControlJobExist("E94CJ5")));
            }
            finally
            {
                CleanUp(null, new[] { "E94CJ5" }, "E94PJ5");
            }
        }

        [Fact]
        public void DeselectRequeuesTheHeadAndCancellingAnotherJobKeepsTheCurrentOne()
        {
            TestHost.OnlineRemote();
            try
            {
                TestHost.CreateProcessJob("E94PJ6", "E94C6", 1);
                TestHost.CreateProcessJob("E94PJ7", "E94C7", 1);
                // Its carrier is on no port, so the auto start keeps failing and the job stays selected.
                Reply(14, 9, ControlJob("E94CJ6", true, new[] { "E94C6" }, "E94PJ6"));
                // The enum member is spelled Seleced as written.
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobSelected E94CJ6") && State("E94CJ6") == E94ControlJobState.Seleced));
                Reply(14, 9, ControlJob("E94CJ7", false, new[] { "E94C7" }, "E94PJ7"));
                // Deselect applies only to the job at the head; naming any other job gives this
                // consistency error.
                Assert.Equal((false, "Current control job object id E94CJ6 is not consistent with requesting control job object id E94CJ7."), Command("E94CJ7", Deselect));
                // A job chosen to run next goes behind the current job, which keeps the head.
                var manager = E94ControlJobManager.Instance;
                Assert.True(manager.SelectParticularControlToSelected(manager.GetE94ControlJob("E94CJ7"), out _));
                // Deselecting the head puts E94CJ6 back to Queued and lets E94CJ7 take its place;
                // E94CJ7 waits for Start because its StMethod is false.
                Assert.Equal((true, ""), Command("E94CJ6", Deselect));
                Assert.True(TestHost.WaitUntil(() => Has("ControlJobWaitingForStart E94CJ7") && State("E94CJ7") == E94ControlJobState.WaitingForStart));
                Assert.Equal(E94ControlJobState.Queued, State("E94CJ6"));

                // Cancel on a queued job removes it at once, so no wait is needed.
                Assert.Equal((true, ""), Command("E94CJ6", Cancel));
                Assert.False(E94ControlJobManager.Instance.IsControlJobExist("E94CJ6"));
                Assert.Equal((true, ""), Command("E94CJ7", Abort));
                Assert.True(TestHost.WaitUntil(() => !E94ControlJobManager.Instance.IsControlJobExist("E94CJ7")));
            }
            finally
            {
                CleanUp(null, new[] { "E94CJ6", "E94CJ7" }, "E94PJ6", "E94PJ7");
            }
        }

        /// <summary>
        /// Only notifications whose data is a dictionary holding a CtrlJobID key are recorded; all
        /// others are ignored.
        /// </summary>
        private void OnNotified(string name, object data)
        {
            if (data is IDictionary<string, object> values && values.TryGetValue("CtrlJobID", out var id))
            {
                lock (_events)
                    _events.Add(name + " " + id);
            }
        }

        /// <summary>
        /// The match is exact, so an entry must carry both the event name and the id.
        /// </summary>
        private bool Has(string entry)
        {
            lock (_events)
                return _events.Contains(entry);
        }

        private static E94ControlJobState State(string controlJobId)
        {
            // Reads the live state from the manager instead of from events, so waits can combine
            // both sources.
            return E94ControlJobManager.Instance.GetE94ControlJob(controlJobId).State;
        }

        private static List<string> Calls()
        {
            // Returns a copy taken under the list's lock, so callers enumerate it without racing
            // new calls.
            lock (TestHost.Command.Calls)
                return TestHost.Command.Calls.ToList();
        }

        private static E87LoadPort Port
        {
            // Looks port 2 up again on every access; all carriers in these tests use this port.
            get { return Singleton<E87LoadPortManager>.Instance.GetLoadPort(2); }
        }

        /// <summary>
        /// Plays a carrier onto load port 2: read id, host ProceedWithCarrier with a slot map of a
        /// substrate in slot 1 and none in slot 2, then the matching map.
        /// </summary>
        private static void VerifyCarrier(string carrierId)
        {
            // The port is homed, the carrier arrives and its id is read, which leaves it waiting
            // for the host.
            Port.OnLPHomed();
            Port.CarrierArrive();
            Port.CarrierIDReadSuccess(carrierId);
            Assert.True(TestHost.WaitUntil(() => Port.CarrierIdStatus == CarrierIdStatus.WaitingForHost && Port.SlotMapStatus == SlotMapStatus.NotRead));
            // The host's SlotMap values must agree with the map the tool reports later, or slot
            // map verification will not reach VerificationOk.
            var attributes = new ListItem(Pair("Capacity", new ByteItem(2)), Pair("SubstrateCount", new ByteItem(1)),
                Pair("ContentMap", new ListItem(new ListItem(TestHost.A("L1"), TestHost.A("W1")), new ListItem())),
                Pair("SlotMap", new ListItem(new ByteItem(3), new ByteItem(1))));
            // S3F17: DATAID 1, carrier action, carrier id, port number 2 and the attribute list;
            // Reply waits for the S3F18.
            Reply(3, 17, new ListItem(new UIntItem(1), TestHost.A("ProceedWithCarrier"), TestHost.A(carrierId), new ByteItem(2), attributes));
            // The tool's map result, which is checked against the host's SlotMap above.
            Port.MappingComplete(carrierId, "10");
            // The carrier may not exist yet while polling, hence the null-conditional access
            // before the status checks.
            Assert.True(TestHost.WaitUntil(() => E87CarrierManager.Instance.GetCarrier(carrierId)?.CarrierIdStatus == CarrierIdStatus.IdVerificationOk
                && E87CarrierManager.Instance.GetCarrier(carrierId).SlotMapStatus == SlotMapStatus.VerificationOk));
        }

        /// <summary>
        /// Leaves no control job queued, removes the process jobs and takes the carrier off port 2,
        /// waiting until the port is ready to load again.
        /// </summary>
        private static void CleanUp(string carrierId, string[] controlJobs, params string[] processJobs)
        {
            var manager = E94ControlJobManager.Instance;
            // Jobs that already ended are skipped; Queued jobs are taken off the queue, and jobs
            // in any other state are aborted.
            foreach (var id in controlJobs.Where(manager.IsControlJobExist))
            {
                if (State(id) == E94ControlJobState.Queued)
                    manager.Remove(id, out _);
                else
                    manager.AbortJob(id, out _);
                // The wait's result is ignored, so cleanup continues even if a job lingers.
                TestHost.WaitUntil(() => !manager.IsControlJobExist(id));
            }
            // Every named process job is reported PROCESS_COMPLETE, including ones the test
            // already removed.
            foreach (var id in processJobs)
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, id, EnumProcessJobState.PROCESS_COMPLETE);
            if (carrierId != null)
            {
                Port.UnloadComplete();
                Port.CarrerRemove(carrierId);
                // Unloading and removal are asynchronous; the wait ends when both statuses read 99
                // and the port is ReadyToLoad again.
                TestHost.WaitUntil(() => (int)Port.CarrierIdStatus == 99 && (int)Port.SlotMapStatus == 99 && Port.TransferState == LoadPortTransferState.ReadyToLoad);
            }
            // Discards messages the equipment sent during cleanup.
            TestHost.Drain();
        }

        /// <summary>
        /// The S14F9 body: OBJSPEC, OBJTYPE and every required attribute (StMethod last).
        /// </summary>
        private static Item ControlJob(string id, bool autoStart, string[] carriers, params string[] processJobs)
        {
            // Each ProcSpec entry is a list of the process job id, an empty list and the byte 1.
            var procSpec = new ListItem(processJobs.Select(p => (Item)new ListItem(TestHost.A(p), new ListItem(), new ByteItem(1))).ToArray());
            // OBJSPEC is empty and OBJTYPE is "ControlJob"; the attribute order matters to tests
            // that remove entries by index.
            return new ListItem(TestHost.A(""), TestHost.A("ControlJob"), new ListItem(Pair("ObjID", TestHost.A(id)),
                Pair("InSpec", new ListItem(carriers.Select(TestHost.A).ToArray())), Pair("OutSpec", new ListItem()), Pair("ProcSpec", procSpec),
                Pair("ProcOrder", new ByteItem(0)), Pair("StMethod", new BooleanItem(autoStart))));
        }

        private static Item Pair(string name, Item value)
        {
            return new ListItem(TestHost.A(name), value);
        }

        /// <summary>
        /// Sends a host message and returns its reply, skipping what the equipment sent unasked.
        /// </summary>
        private static SecsMessage Reply(byte stream, byte function, Item body)
        {
            // Drains first so a stale message from an earlier exchange is not taken as this reply.
            TestHost.Drain();
            TestHost.Send(stream, function, body);
            SecsMessage reply;
            // Discards unsolicited messages until the reply arrives, one function above the
            // request (S14F9 is answered by S14F10); a null from Receive ends the loop.
            while ((reply = TestHost.Receive()) != null && (reply.Header.Stream != stream || reply.Header.Function != function + 1))
            {
            }
            // A null here means no matching reply arrived.
            Assert.NotNull(reply);
            return reply;
        }

        /// <summary>
        /// OBJACK of an S14F10 and its error text.
        /// </summary>
        private static (int, string) Ack(SecsMessage s14f10)
        {
            // The third item of the S14F10 holds OBJACK and the error list; each error is a pair
            // of code and text.
            var status = s14f10.Data.DataItems[2];
            var errors = status.DataItems[1].DataItems;
            // Only the first error's text is returned; an empty error list gives "".
            return (int.Parse(status.DataItems[0].GetValue()), errors.Count == 0 ? "" : errors[0].DataItems[1].GetString());
        }

        /// <summary>
        /// Sends S16F27 and returns ACKA of the S16F28 and its error text.
        /// </summary>
        private static (bool, string) Command(string controlJobId, byte command)
        {
            // S16F27 body: control job id, command byte, and an empty parameter list.
            var s16f28 = Reply(16, 27, new ListItem(TestHost.A(controlJobId), new ByteItem(command), new ListItem()));
            var errors = s16f28.Data.DataItems[1].DataItems;
            // ACKA is read as the text "True"; the error list has the same code-and-text shape as
            // in S14F10.
            return (s16f28.Data.DataItems[0].GetValue() == "True", errors.Count == 0 ? "" : errors[0].DataItems[1].GetString());
        }
    }
}
