/*
 * Sends host primaries in ONLINE_REMOTE and checks both the replies and what reached the equipment
 * side through TestHost's Command. Calls holds equipment calls as text, Sequences holds stored
 * process programs, and Result and Reason set how the equipment answers. Command is shared, so
 * tests that change Result or Reason put them back in finally. Ids get a random suffix from NewId
 * so that entries from other tests cannot match.
 */
using SecsGem.Core.ItemModel;
using System;
using System.Linq;
using Xunit;
using static SecsGem.Core.Application.Tests.HostSide;
using static SecsGem.Core.Application.Tests.TestHost;

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// Host messages through the dispatch table: remote commands, process programs, terminal text
    /// and object requests, with the application ONLINE_REMOTE.
    /// </summary>
    public class HostMessageTests
    {
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        private static bool Called(string call)
        {
            // Reads of Calls are made under a lock on the list itself, as in the terminal test.
            lock (Command.Calls)
                return Command.Calls.Contains(call);
        }

        [Fact]
        public void ExactKeyBeatsStreamKeyAndUnlistedMessagesGetNoReply()
        {
            OnlineRemote();

            // S16F27 is a control-job command, not one for the stream 16 process-job analyser.
            Assert.True(Send(16, 27, new ListItem(A("CJ-none"), new ByteItem(1), new ListItem())));
            var reply = Expect(16, 28).Data;
            // The S16F28 reply has False as its first item, and its error text names the job id.
            Assert.Equal("False", reply[0].GetValue());
            Assert.Contains("CJ-none", reply[1][0][1].GetString());

            // S5F3 gets no answer: Send returns false and no S5F4 arrives within 300 ms.
            Assert.False(Send(5, 3, new ListItem()));
            Assert.Null(Expect(5, 4, 300));
        }

        [Fact]
        public void ControlJobCreateWithoutAttributesIsRefusedWithAReply()
        {
            OnlineRemote();

            // ControlJob with no attribute list is answered by S14F10, which echoes OBJ, has
            // status 1 and carries the ObjSpec error text.
            Send(14, 9, new ListItem(A("OBJ"), A("ControlJob")));
            var reply = Expect(14, 10).Data;
            Assert.Equal("OBJ", reply[0].GetString());
            Assert.Equal("1", reply[2][0].GetValue());
            Assert.Equal("S14F9 ObjSpec Error.", reply[2][1][0][1].GetString());
        }

        [Fact]
        public void RemoteCommandGoesToTheEquipmentWithItsParametersInOrder()
        {
            OnlineRemote();
            string command = NewId("START-");

            var parameters = new ListItem(new ListItem(A("PPID"), A("Recipe1")),
                new ListItem(A("SLOTS"), new ListItem(new ByteItem(1), new ByteItem(3))));
            // The call text joins parameter values with commas and writes a nested list in
            // brackets: PPID Recipe1 and SLOTS 1,3 give Recipe1,[1,3].
            Assert.True(Send(2, 49, new ListItem(new UIntItem(1), A("OBJ"), A(command), parameters)));

            var reply = Expect(2, 50).Data;
            // The reply is 0 with an empty second item.
            Assert.Equal("0", reply[0].GetValue());
            Assert.Equal(0, reply[1].Count());
            Assert.True(Called("ExcuteCommand " + command + " Recipe1,[1,3]"));
        }

        [Fact]
        public void RefusedRemoteCommandIsAnsweredWithTheCommandsReason()
        {
            OnlineRemote();
            Command.Result = false;
            Command.Reason = "Chamber busy";
            try
            {
                Send(2, 41, new ListItem(A("STOP"), new ListItem()));
                var reply = Expect(2, 42).Data;
                // The refused S2F41 is answered 2, with the command's Reason as the first text of
                // the second item.
                Assert.Equal("2", reply[0].GetValue());
                Assert.Equal("Chamber busy", reply[1][0][0].GetString());
            }
            finally
            {
                Command.Result = true;
                Command.Reason = "";
            }
        }

        [Fact]
        public void ProcessProgramIsStoredReadListedFormattedAndDeleted()
        {
            OnlineRemote();
            string ppid = NewId("PP-");

            // The program body is stored with its newline.
            Send(7, 3, new ListItem(A(ppid), A("step1\nstep2")));
            Assert.Equal("0", Expect(7, 4).Data.GetValue());

            Send(7, 5, A(ppid));
            var program = Expect(7, 6).Data;
            Assert.Equal(new[] { ppid, "step1\nstep2" }, program.DataItems.Select(i => i.GetString()));

            Send(7, 19, new ListItem());
            Assert.Contains(ppid, Expect(7, 20).Data.DataItems.Select(i => i.GetString()));

            Send(7, 25, A(ppid));
            var formatted = Expect(7, 26).Data;
            Assert.Equal(new[] { ppid, "SECSGEM-EQ", "1.0.0" }, formatted.DataItems.Take(3).Select(i => i.GetString()));
            // The second step is numbered 2 and holds step2, so the body is split at the newline.
            Assert.Equal("2", formatted[3][1][0].GetValue());
            Assert.Equal("step2", formatted[3][1][1][0].GetString());

            // A repeated id is deleted once: a second delete of it would fail.
            Send(7, 17, new ListItem(A(ppid), A(ppid)));
            Assert.Equal("0", Expect(7, 18).Data.GetValue());
            Assert.False(Command.Sequences.ContainsKey(ppid));
        }

        [Fact]
        public void ProcessProgramRefusalsUnknownIdsAndDeleteAll()
        {
            OnlineRemote();
            string first = NewId("PP-"), second = NewId("PP-");
            // Programs are seeded straight into Sequences.
            Command.Sequences[first] = "a";
            Command.Sequences[second] = "b";

            Send(7, 5, A("PP-none"));
            // An unknown id is answered with an empty body.
            Assert.Equal("", Expect(7, 6).Data[1].GetString());

            // Deletion stops at the unknown id: the program after it stays.
            Send(7, 17, new ListItem(A(first), A("PP-none"), A(second)));
            // The reply for a delete that meets an unknown id is 7.
            Assert.Equal("7", Expect(7, 18).Data.GetValue());
            Assert.False(Command.Sequences.ContainsKey(first));
            Assert.True(Command.Sequences.ContainsKey(second));

            // With Result false, storing a program is also answered 7.
            Command.Result = false;
            try
            {
                Send(7, 3, new ListItem(A(first), A("c")));
                Assert.Equal("7", Expect(7, 4).Data.GetValue());
            }
            finally
            {
                Command.Result = true;
            }

            // An empty list deletes every program.
            Send(7, 17, new ListItem());
            Assert.Equal("0", Expect(7, 18).Data.GetValue());
            Assert.Empty(Command.Sequences);
        }

        [Fact]
        public void TerminalTextIsShownLineByLineAndAccepted()
        {
            OnlineRemote();
            // The id starts with a space so each line ends with it, and Calls can be filtered with
            // EndsWith.
            string id = NewId(" ");
            var binaryZero = new Item(DataFormat.SecsBinary, (byte)0);

            using (var events = new EventRecorder(name => name == "TerminalMessage"))
            {
                Send(10, 3, new ListItem(binaryZero, A("one" + id)));
                Assert.Equal("0", Expect(10, 4).Data.GetValue());
                // S10F5 with two lines gives one notification and one call per line, in order
                // after the S10F3 line.
                Send(10, 5, new ListItem(binaryZero, new ListItem(A("two" + id), A("three" + id))));
                Assert.Equal("0", Expect(10, 6).Data.GetValue());

                var lines = new[] { "one" + id, "two" + id, "three" + id };
                Assert.Equal(lines.Select(l => "TerminalMessage:" + l), events.Seen);
                lock (Command.Calls)
                    Assert.Equal(lines.Select(l => "ShowTerminalMessage " + l), Command.Calls.Where(c => c.EndsWith(id)));
            }
        }
    }
}
