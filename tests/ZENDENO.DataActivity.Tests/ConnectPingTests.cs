/*
 * Checks that ConnectPing.TestNetConnection reports the loopback address reachable when called
 * with 64.
 */
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class ConnectPingTests
    {
        [Fact]
        public void LoopbackAnswers()
        {
            Assert.True(ConnectPing.TestNetConnection("127.0.0.1", 64));
        }
    }
}
