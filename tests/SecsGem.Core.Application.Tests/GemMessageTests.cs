/*
 * Sends two host primaries after OnlineRemote and checks the equipment's replies. S1F1 gets an
 * S1F2 carrying model and revision strings, and S6F11 gets an S6F12 holding a binary 0. Both
 * replies are expected to carry system bytes 7.
 */
using Xunit;
using static SecsGem.Core.Application.Tests.HostSide;

namespace SecsGem.Core.Application.Tests
{
    public class GemMessageTests
    {
        [Fact]
        public void AreYouThereIsAnsweredWithModelAndRevision()
        {
            TestHost.OnlineRemote();

            Assert.True(TestHost.Send(1, 1, new ItemModel.ListItem()));

            // Receive takes the next message without filtering, so this test relies on the S1F2
            // being the first to arrive.
            var reply = TestHost.Receive();
            Assert.Equal(2, reply.Header.Function);
            Assert.Equal(7u, reply.Header.SystemBytes);
            Assert.Equal("SECSGEM-EQ", reply.Data.DataItems[0].GetString());
            Assert.Equal("1.0.0", reply.Data.DataItems[1].GetString());
        }

        [Fact]
        public void EventReportIsAcknowledged()
        {
            TestHost.OnlineRemote();

            Assert.True(TestHost.Send(6, 11, new ItemModel.ListItem(new ItemModel.UIntItem(1), new ItemModel.UIntItem(100), new ItemModel.ListItem())));

            var reply = Expect(6, 12);
            Assert.Equal(7u, reply.Header.SystemBytes);
            Assert.Equal(DataFormat.SecsBinary, reply.Data.Format);
            Assert.Equal("0", reply.Data.GetValue());
        }
    }
}
