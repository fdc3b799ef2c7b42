using Xunit;

namespace SecsGem.Core.Application.Tests
{
    public class GemMessageTests
    {
        [Fact]
        public void AreYouThereIsAnsweredWithModelAndRevision()
        {
            TestHost.OnlineRemote();

            Assert.True(TestHost.Send(1, 1, new ItemModel.ListItem()));

            var reply = TestHost.Receive();
            Assert.Equal(2, reply.Header.Function);
            Assert.Equal(7u, reply.Header.SystemBytes);
            Assert.Equal("SECSGEM-EQ", reply.Data.DataItems[0].GetString());
            Assert.Equal("1.0.0", reply.Data.DataItems[1].GetString());
        }
    }
}
