using System;
using TeamsWizard;
using Xunit;

namespace TeamsWizard.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test and disposes it afterwards, so each test's registry
    /// writes are removed.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private readonly Configuration config = new Configuration();

        public void Dispose()
        {
            // Registry values outlive the process, so any name a test writes must be listed here.
            foreach (string name in new[] { "CustomBalloonDisplayTime", "ContactLookupPatterns", "HideMenuExit", "ContactLookupRESTPassword", "SIPDomains", "LicenseKey" })
            {
                TestRegistry.Delete(name);
            }
        }

        [Fact]
        public void Lookup_PolicyBeforeUserBeforeMachineBeforeDefault()
        {
            Assert.Equal(10000, config.CustomBalloonDisplayTime.Value);
            Assert.Equal(ConfigSource.Default, config.CustomBalloonDisplayTime.Source);

            TestRegistry.Set(ConfigValue.RegistryBaseHKLM, "CustomBalloonDisplayTime", 4000);
            Assert.Equal(4000, config.CustomBalloonDisplayTime.Value);
            Assert.Equal(ConfigSource.HKLM, config.CustomBalloonDisplayTime.Source);

            // A value under the legacy user key still reports its source as HKCU.
            TestRegistry.Set(ConfigValue.RegistryBaseHKCUlegacy, "CustomBalloonDisplayTime", 3000);
            Assert.Equal(3000, config.CustomBalloonDisplayTime.Value);
            Assert.Equal(ConfigSource.HKCU, config.CustomBalloonDisplayTime.Source);

            // Writing through Value goes to the user's key, which still ranks below policy.
            config.CustomBalloonDisplayTime.Value = 2000;
            Assert.Equal(2000, config.CustomBalloonDisplayTime.Value);

            // Policy wins even over the value just written.
            TestRegistry.Set(ConfigValue.RegistryBaseGPO, "CustomBalloonDisplayTime", 1000);
            Assert.Equal(1000, config.CustomBalloonDisplayTime.Value);
            Assert.Equal(ConfigSource.GPO, config.CustomBalloonDisplayTime.Source);
        }

        [Fact]
        public void TypedValues_RoundTripThroughTheUsersKey()
        {
            config.ContactLookupPatterns.Value = new[] { "1:^\\+41", "2:.*:2" };
            config.HideMenuExit.Value = true;

            Assert.Equal(new[] { "1:^\\+41", "2:.*:2" }, new Configuration().ContactLookupPatterns.Value);
            Assert.True(new Configuration().HideMenuExit.Value);
            // A bool is stored as the number 1.
            Assert.Equal(1, Microsoft.Win32.Registry.GetValue(ConfigValue.RegistryBaseHKCU, "HideMenuExit", null));
        }

        [Fact]
        public void CryptoString_IsStoredEncryptedAndReadsBack()
        {
            config.ContactLookupRESTPassword.Value = "s3cret";

            string stored = (string)Microsoft.Win32.Registry.GetValue(ConfigValue.RegistryBaseHKCU, "ContactLookupRESTPassword", null);
            Assert.StartsWith("encrypted:", stored);
            Assert.DoesNotContain("s3cret", stored);
            Assert.Equal("s3cret", new Configuration().ContactLookupRESTPassword.Value);

            // A value without the "encrypted:" prefix is returned as written.
            TestRegistry.Set(ConfigValue.RegistryBaseHKCU, "ContactLookupRESTPassword", "plain");
            Assert.Equal("plain", new Configuration().ContactLookupRESTPassword.Value);
        }

        [Fact]
        public void Licence_IsRefusedWithoutAValidKey()
        {
            TestRegistry.Set(ConfigValue.RegistryBaseHKCU, "SIPDomains", new[] { "example.ch" });
            // Configured domains without any licence key are refused.
            Assert.False(config.IsLicensed());

            TestRegistry.Set(ConfigValue.RegistryBaseHKCU, "LicenseKey", "not-a-licence-key");
            Assert.False(config.IsLicensed());
        }
    }
}
