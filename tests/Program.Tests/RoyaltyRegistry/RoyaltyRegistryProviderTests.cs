using System;
using Briteza.Shared.RoyaltyRegistry;
using Briteza.Shared.RoyaltyRegistry.Models;
using Xunit;

namespace Program.Tests.RoyaltyRegistry
{
    public class RoyaltyRegistryProviderTests
    {
        /// <summary>
        /// Exactly one identity (hardware serial or device identifier) must be given; whitespace
        /// counts as blank.
        /// </summary>
        [Theory]
        [InlineData(null, null, false)]
        [InlineData("  ", null, false)]
        [InlineData("SERIAL-1", "device-1", false)]
        [InlineData("SERIAL-1", null, true)]
        [InlineData("  ", "device-1", true)]
        public void Constructor_AcceptsExactlyOneIdentity(string? serial, string? deviceId, bool accepted)
        {
            RoyaltyRegistryProvider Create() =>
                new("app.bundle", "1.0", OperatingSystemType.Windows, serial, deviceId);

            if (accepted)
            {
                using var provider = Create();
            }
            else
            {
                Assert.Throws<ArgumentException>(() => Create());
            }
        }
    }
}
