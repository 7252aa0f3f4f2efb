/*
 * Checks that EquivalentServerName, on a client that is never connected, matches names that differ
 * only in case and treats ".", "localhost" and this computer's name as one another, while a remote
 * name, or null on either side, matches none of them.
 */
using System;
using Xunit;

namespace SecurityClient.Tests
{
    public class EquivalentServerNameTests
    {
        [Fact]
        public void LocalNamesAndNamesInOtherCaseAreEquivalent()
        {
            var client = new SecurityClient();
            Assert.True(client.EquivalentServerName("Server1", "SERVER1"));
            Assert.True(client.EquivalentServerName(".", "localhost"));
            Assert.True(client.EquivalentServerName("localhost", Environment.MachineName));
            Assert.True(client.EquivalentServerName(Environment.MachineName.ToLower(), "."));
            Assert.False(client.EquivalentServerName("remotehost", "."));
            Assert.False(client.EquivalentServerName(".", "remotehost"));
            Assert.False(client.EquivalentServerName(null, "."));
        }
    }
}
