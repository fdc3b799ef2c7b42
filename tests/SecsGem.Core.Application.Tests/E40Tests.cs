/*
 * Runs E40 process jobs end to end. Each test goes online remote, sends host S16 primaries through
 * TestHost.Send and reads the matching S16 replies with Next, which skips every other message. The
 * tool side is played by raising ProcessJobStateChanged through OP.DoOperation. Job state is read
 * straight from the E40ProcessJobManager singleton, and what reached the equipment's command
 * handler is read from TestHost.Command.Calls. The queue and the command stub are shared by every
 * test, so ids get a random suffix from Id. Each test's finally block completes its jobs through
 * Remove, and the one test that changes Command.Result and Reason sets them back.
 */
using Aitex.Core.RT.OperationCenter;
using MECF.Framework.Common.Jobs;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using SecsGem.Hsms.Core;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// E40 process jobs from the host (S16) and from the tool (ProcessJobStateChanged, S16F7).
    /// </summary>
    public class E40Tests
    {
        /// <summary>
        /// Shared singleton, so jobs left by one test count against the queue space seen by the
        /// next.
        /// </summary>
        private static E40ProcessJobManager Jobs
        {
            get { return E40ProcessJobManager.Instance; }
        }

        [Fact]
        public void HostCreatesListsCommandsAndDequeuesAJob()
        {
            TestHost.OnlineRemote();
            string job = Id("PJ"), carrier = Id("CA");
            try
            {
                // Index 5 of the spec array holds the pause-event list: swapping in a list with U4
                // 4001 makes the created job's PauseEvent read back exactly [4001].
                var spec = TestHost.ProcessJobSpec(job, carrier, "Recipe1", 13, 1, 2);
                spec[5] = new ListItem(new UIntItem(4001));
                var created = Create(spec);
                // The S16F12 starts with the job id it answers; AssertAck then checks the
                // acknowledge that follows it.
                Assert.Equal(job, created.Data.DataItems[0].GetString());
                AssertAck(created, true);
                Assert.Equal(new List<int> { 4001 }, Jobs.GetProcessJobById(job).PauseEvent);
                // Called matches by prefix, so this checks that the handler got the recipe and the
                // carrier as well as the job id.
                Assert.True(Called("CreateProcessJob " + job + " Recipe1 " + carrier));

                // S16F19 with an empty list asks for every job; the S16F20 entry for this job
                // carries the id, then a value that reads 0 for a job just created.
                var list = Send(19, new ListItem());
                var entry = list.Data.DataItems.Find(e => e.DataItems[0].GetString() == job);
                Assert.Equal("0", entry.DataItems[1].GetValue());

                // S16F21 answers with the free space, which the test expects to be 10 minus every
                // job held, e.g. 9 when this is the only job queued.
                Assert.Equal((10 - Jobs.GetAllProcessJobs().Count).ToString(), Send(21, new ListItem()).Data.GetValue());

                // S16F5 body: DATAID, job id, command, then a list of name and value pairs; the
                // handler call shows the command, the job and the value after a comma.
                var command = Send(5, new ListItem(new UIntItem(1), TestHost.A(job), TestHost.A("START"),
                    new ListItem(new ListItem(TestHost.A("SPEED"), TestHost.A("fast")))));
                AssertAck(command, true);
                Assert.True(Called("ExcuteCommand START " + job + ",fast"));

                // S16F17 dequeues; the S16F18 lists the dequeued id first, and the job must then
                // be gone from the manager.
                var dequeued = Send(17, new ListItem(TestHost.A(job)));
                Assert.Equal(job, dequeued.Data.DataItems[0].DataItems[0].GetString());
                AssertAck(dequeued, true);
                Assert.False(Jobs.IsContained(job));
            }
            finally
            {
                // Runs even when an assert failed mid-test, so a leftover job does not use up
                // queue space for later tests.
                Remove(job);
            }
        }

        [Fact]
        public void CreateRefusesABadJobWithTheReason()
        {
            TestHost.OnlineRemote();
            string job = Id("PJ"), carrier = Id("CA");
            try
            {
                // Create writes only Recipe1.rcp, so NoRecipe has no file and is refused.
                AssertAck(Create(TestHost.ProcessJobSpec(job, carrier, "NoRecipe", 13, 1)), false, "RecipeID :NoRecipe is not exist");
                // The fourth ProcessJobSpec argument at 1 instead of 13 is refused with MtlType
                // Undefined.
                AssertAck(Create(TestHost.ProcessJobSpec(job, carrier, "Recipe1", 1, 1)), false, "MtlType Undefined");
                var twoCarriers = TestHost.ProcessJobSpec(job, carrier, "Recipe1", 13, 1);
                // Index 2 of the spec is the carrier list; appending a second entry, a carrier id
                // and its slot list, is refused.
                twoCarriers[2].AddItem(new ListItem(TestHost.A(Id("CA")), new ListItem(new ByteItem(1))));
                AssertAck(Create(twoCarriers), false, "more than one carrier");
                // The prefix holds the job id alone, so none of the three refused specs may have
                // reached the handler.
                Assert.False(Called("CreateProcessJob " + job));

                AssertAck(TestHost.CreateProcessJob(job, carrier, 1), true);
                // The same job id is refused even with another carrier, so duplicates are found by
                // job id.
                AssertAck(TestHost.CreateProcessJob(job, Id("CA"), 1), false, job + " is already exists");
            }
            finally
            {
                Remove(job);
            }
        }

        [Fact]
        public void CreateIsRefusedWhenTheQueueIsFull()
        {
            TestHost.OnlineRemote();
            var jobs = new List<string>();
            var specs = new ListItem();
            try
            {
                // One spec per free place, counted down from the space reported now, so the batch
                // fills the queue exactly, whatever other tests left in it.
                for (int i = Jobs.GetProcessJobSpace(); i > 0; i--)
                {
                    jobs.Add(Id("PJ"));
                    specs.AddItem(new ListItem(TestHost.ProcessJobSpec(jobs[jobs.Count - 1], Id("CA"), "Recipe1", 13, 1)));
                }
                // Writes the recipe file that Create would, since this batch goes straight to
                // S16F15.
                Recipe();
                // S16F15 body: DATAID, then a list holding one list of spec items per job.
                AssertAck(Send(15, new ListItem(new UIntItem(1), specs)), true);
                Assert.Equal("0", Send(21, new ListItem()).Data.GetValue());

                string job = Id("PJ");
                // With the space at 0, a single create is refused with No Space and nothing is
                // queued.
                AssertAck(TestHost.CreateProcessJob(job, Id("CA"), 1), false, "No Space");
                Assert.False(Jobs.IsContained(job));
            }
            finally
            {
                Remove(jobs.ToArray());
            }
        }

        [Fact]
        public void MultiCreateCreatesNothingWhenACheckFails()
        {
            TestHost.OnlineRemote();
            string good = Id("PJ"), bad = Id("PJ");
            try
            {
                Recipe();
                var specs = new ListItem(new ListItem(TestHost.ProcessJobSpec(good, Id("CA"), "Recipe1", 13, 1)),
                    new ListItem(TestHost.ProcessJobSpec(bad, Id("CA"), "Recipe1", 1, 1)));
                // Good first and bad second in one S16F15: the reply names the bad id at index 1
                // of its first list and refuses the whole batch.
                var reply = Send(15, new ListItem(new UIntItem(1), specs));
                Assert.Equal(bad, reply.Data.DataItems[0].DataItems[1].GetString());
                AssertAck(reply, false, "MtlType Undefined");
                // Neither job exists and the good one never reached the handler, so every spec is
                // checked before any job is created.
                Assert.False(Jobs.IsContained(good) || Jobs.IsContained(bad));
                Assert.False(Called("CreateProcessJob " + good));
            }
            finally
            {
                Remove(good, bad);
            }
        }

        [Fact]
        public void CommandIsRefusedForAnUnknownJobAndAnswersTheEquipmentsRefusal()
        {
            TestHost.OnlineRemote();
            string job = Id("PJ");
            try
            {
                // An unknown job is refused by the application before the handler is called.
                AssertAck(Send(5, new ListItem(new UIntItem(1), TestHost.A(job), TestHost.A("STOP"), new ListItem())), false, job + " not exists");
                Assert.False(Called("ExcuteCommand STOP " + job));

                TestHost.CreateProcessJob(job, Id("CA"), 1);
                // The command stub is set to refuse, so the reply must carry the handler's own
                // reason.
                TestHost.Command.Result = false;
                TestHost.Command.Reason = "busy";
                AssertAck(Send(5, new ListItem(new UIntItem(1), TestHost.A(job), TestHost.A("STOP"), new ListItem())), false, "busy");
                Assert.True(Called("ExcuteCommand STOP " + job));
            }
            finally
            {
                // TestHost.Command is shared, so the refusal is undone even if an assert failed.
                TestHost.Command.Result = true;
                TestHost.Command.Reason = "";
                Remove(job);
            }
        }

        [Fact]
        public void DequeueIsOnlyForJobsNotStarted()
        {
            TestHost.OnlineRemote();
            string queued = Id("PJ"), started = Id("PJ");
            try
            {
                TestHost.CreateProcessJob(queued, Id("CA"), 1);
                TestHost.CreateProcessJob(started, Id("CA"), 1);
                // The tool moves only this job to PROCESSING; the other stays as created.
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, started, EnumProcessJobState.PROCESSING);
                TestHost.Drain();

                // Dequeuing both is refused, naming the started job, and the queued one stays too,
                // so a dequeue is all or nothing.
                AssertAck(Send(17, new ListItem(TestHost.A(queued), TestHost.A(started))), false, started + " state error");
                Assert.True(Jobs.IsContained(queued) && Jobs.IsContained(started));
            }
            finally
            {
                Remove(queued, started);
            }
        }

        [Fact]
        public void ToolStateChangesSendMilestonesSetTimesAndRemoveTheCompletedJob()
        {
            TestHost.OnlineRemote();
            string job = Id("PJ");
            try
            {
                TestHost.CreateProcessJob(job, Id("CA"), 1);
                // The job object is held across its removal at the end, so its times can still be
                // read after it leaves the manager.
                var e40Job = Jobs.GetProcessJobById(job);

                Assert.Equal("1", Milestone(job, EnumProcessJobState.SETTING_UP));
                Assert.Equal(E40ProcessJobState.SETTING_UP, e40Job.ProcessJobState);
                Assert.Equal("5", Milestone(job, EnumProcessJobState.WAITING_FOR_START));
                Assert.Equal("2", Milestone(job, EnumProcessJobState.PROCESSING));
                // PROCESSING sets StartTime, while EndTime stays default until PROCESS_COMPLETE
                // sets it.
                Assert.NotEqual(default, e40Job.StartTime);
                Assert.Equal(default, e40Job.EndTime);
                Assert.Equal("3", Milestone(job, EnumProcessJobState.PROCESS_COMPLETE));
                Assert.True(e40Job.EndTime >= e40Job.StartTime);
                // PROCESS_COMPLETE both sends its milestone and removes the job.
                Assert.False(Jobs.IsContained(job));
            }
            finally
            {
                Remove(job);
            }
        }

        /// <summary>
        /// The tool reports a state; returns the milestone of the S16F7 it gives for the job.
        /// </summary>
        private static string Milestone(string job, EnumProcessJobState state)
        {
            OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, job, state);
            // Next skips any message that is not S16F7, so other traffic from the state change is
            // discarded.
            var alert = Next(7);
            // Item 1 of the S16F7 is the job id and item 2 the milestone value.
            Assert.Equal(job, alert.Data.DataItems[1].GetString());
            return alert.Data.DataItems[2].GetValue();
        }

        private static string Id(string prefix)
        {
            // Format N gives 32 hex digits without hyphens; the first 8 make ids such as
            // PJ-3f9a0c1e, new on every call, so tests never reuse a job or carrier id.
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static void Recipe()
        {
            // Recipes folder under the test's base directory; CreateDirectory does nothing when
            // the folder exists and WriteAllText overwrites, so this may run any number of times.
            string recipes = Path.Combine(AppContext.BaseDirectory, "Recipes");
            Directory.CreateDirectory(recipes);
            File.WriteAllText(Path.Combine(recipes, "Recipe1.rcp"), "step");
        }

        private static SecsMessage Create(Item[] spec)
        {
            Recipe();
            // DATAID 1 first, then the spec items, make the S16F11 body.
            var body = new ListItem(new UIntItem(1));
            foreach (var item in spec)
                body.AddItem(item);
            return Send(11, body);
        }

        /// <summary>
        /// Sends a host S16 message and returns the S16 message of the next function.
        /// </summary>
        private static SecsMessage Send(byte function, Item body)
        {
            // Send must report the message handled; the reply sought is the next function, e.g. 11
            // gives S16F12.
            Assert.True(TestHost.Send(16, function, body));
            return Next(function + 1);
        }

        private static SecsMessage Next(int function)
        {
            SecsMessage message;
            // Messages of other streams or functions are dropped while searching; a null from
            // Receive stops the loop and fails the NotNull assert.
            do
                message = TestHost.Receive();
            while (message != null && !(message.Header.Stream == 16 && message.Header.Function == function));
            Assert.NotNull(message);
            return message;
        }

        /// <summary>
        /// The S16 acknowledge after the job ids: ACKA, and the error text holding the reason.
        /// </summary>
        private static void AssertAck(SecsMessage reply, bool accepted, string reason = null)
        {
            // Item 1 of the reply is the acknowledge; its first value is compared with the bool as
            // text, True or False.
            var ack = reply.Data.DataItems[1];
            Assert.Equal(accepted.ToString(), ack.DataItems[0].GetValue());
            // The reason is looked for in the first error entry's second item and need only be
            // contained there.
            if (reason != null)
                Assert.Contains(reason, ack.DataItems[1].DataItems[0].DataItems[1].GetString());
        }

        private static bool Called(string call)
        {
            // Reads under a lock on the list itself; the prefix match lets callers leave out
            // trailing parameters, e.g. CreateProcessJob PJ-x matches CreateProcessJob PJ-x
            // Recipe1 CA-y.
            lock (TestHost.Command.Calls)
                return TestHost.Command.Calls.Exists(c => c.StartsWith(call));
        }

        /// <summary>
        /// The tool completes each job still queued, which removes it from the queue.
        /// </summary>
        private static void Remove(params string[] jobs)
        {
            foreach (var job in jobs)
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, job, EnumProcessJobState.PROCESS_COMPLETE);
            TestHost.Drain();
        }
    }
}
