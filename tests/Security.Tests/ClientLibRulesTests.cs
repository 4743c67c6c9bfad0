using System;
using Xunit;
using SecMsg.ClientLib;

namespace Security.Tests
{
    public class ClientLibRulesTests
    {
        [Fact]
        public void CompareVersion_OrdersFieldsMajorMinorBuildRevision()
        {
            Assert.Equal(1, SecureMessagingClient.CompareVersion("6.0.2.0", new Version(6, 0, 1, 5)));
        }
    }
}
