/*
 * License gate for the module. ValidateLicenseData passes when the platform runs on a temporary
 * license, or when the license list contains either of the two accepted module names. Otherwise it
 * throws LicensePolicyExceededException, including when the list is null.
 */
using System;
using System.Linq;
using DecisionsFramework;
using DecisionsFramework.ServiceLayer;
using DecisionsFramework.ServiceLayer.Services.Content;

namespace ActiveDirectory
{
    public class ActiveDirectoryInitializer : IModuleLicense
    {
        public void ValidateLicenseData(bool isPlatformOnTempLicense, DecisionsFramework.ModuleLicenseDetail[] moduleLicenses)
        {
            if (!isPlatformOnTempLicense && (
                moduleLicenses == null
                || moduleLicenses.FirstOrDefault(x => x.ModuleName.Equals("Decisions.ActiveDirectory") || x.ModuleName.Equals("Decisions.Enterprise")) == null))
                throw new LicensePolicyExceededException("Your license does not grant access to the Decisions.ActiveDirectory Module.  Please contact support for a license.");
        }
    }
}
