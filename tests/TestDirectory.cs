using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

// One directory per process: the tests take turns on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActiveDirectory.Tests
{
    // The tests run on test-directory.ldif, named before the directory first loads.
    internal static class TestDirectory
    {
        internal const string Server = "localhost", Admin = "EXAMPLE\\admin", AdminPassword = "Admin-Pass1";

        [ModuleInitializer]
        internal static void Use()
        {
            Environment.SetEnvironmentVariable("AD_DIRECTORY_LDIF", Path.Combine(AppContext.BaseDirectory, "test-directory.ldif"));
        }

        internal static ADUser User(string samAccountName)
        {
            return ActiveDirectoryUserSteps.FindUserByProperty(Server, Admin, AdminPassword, "sAMAccountName", samAccountName).Single();
        }
    }
}
