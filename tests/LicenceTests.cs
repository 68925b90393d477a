/*
 * Checks that ValidateLicenseData throws LicensePolicyExceededException when no licence list is
 * given and when the list names only another module, with the platform not on a temporary licence.
 */
using DecisionsFramework;
using DecisionsFramework.ServiceLayer.Services.Content;
using Xunit;

namespace ActiveDirectory.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void RefusesWithoutLicencesAndWithOtherModulesOnly()
        {
            ActiveDirectoryInitializer initializer = new ActiveDirectoryInitializer();
            Assert.Throws<LicensePolicyExceededException>(() => initializer.ValidateLicenseData(false, null));
            Assert.Throws<LicensePolicyExceededException>(() => initializer.ValidateLicenseData(false,
                new[] { new ModuleLicenseDetail { ModuleName = "Decisions.Other" } }));
        }
    }
}
