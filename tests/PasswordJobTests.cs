/*
 * Registers one server for the EXAMPLE domain before any test runs, then changes passwords through
 * SetPasswordStep, ActiveDirectoryUserSteps and ResetPassword. Each new password is proven by
 * binding with it through GetSearcher, which throws DirectoryServicesCOMException when a bind
 * fails.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using DecisionsFramework.Design.Flow;
using DecisionsFramework.ServiceLayer.Services.Accounts.ActiveDirectory;
using Xunit;
using static ActiveDirectory.Tests.TestDirectory;

namespace ActiveDirectory.Tests
{
    public class PasswordJobTests
    {
        static PasswordJobTests()
        {
            // The tests rely on the login prefix EXAMPLE\ and the email domain example.com
            // matching their user names; elsewhere.test matches neither.
            ActiveDirectoryUtilities.Servers.Add(new ActiveDirectoryServerRegistation
            {
                DomainName = "EXAMPLE", DomainLoginPrefix = "EXAMPLE\\", DefaultEmailDomain = "example.com",
                ServerAddress = Server, AccountName = Admin, AccountPassword = AdminPassword,
            });
        }

        private static ResultData Run(string userName)
        {
            // Every run sets New-Pass2, so a later bind with it shows that the step wrote the
            // password.
            return new SetPasswordStep().Run(new StepStartData(new Dictionary<string, object> { { "User Name", userName }, { "New Password", "New-Pass2" } }));
        }

        [Fact]
        public void SetNewPasswordStepSetsItForADomainUser()
        {
            Assert.Equal("Done", Run("EXAMPLE\\bob").ExitPointName);
            ActiveDirectoryMethods.GetSearcher(Server, "bob", "New-Pass2", null);
            // The old password must now be refused.
            Assert.Throws<DirectoryServicesCOMException>(() => ActiveDirectoryMethods.GetSearcher(Server, "bob", "Bob-Pass1", null));
        }

        [Fact]
        public void SetNewPasswordStepFailsWithoutServerOrUser()
        {
            ResultData noServer = Run("bob@elsewhere.test");
            Assert.Equal("Failed", noServer.ExitPointName);
            Assert.Equal("Server could not be found for this user.", noServer.Data["Error Message"]);
            // A known domain with an unknown user also ends in Failed.
            Assert.Equal("Failed", Run("EXAMPLE\\ghost").ExitPointName);
        }

        [Fact]
        public void SetPasswordTakesAnEmailNameAndRefusesAnUnknownOne()
        {
            ActiveDirectoryUserSteps steps = new ActiveDirectoryUserSteps();
            Assert.True(steps.SetPassword("alice@example.com", "Alice-Pass2"));
            ActiveDirectoryMethods.GetSearcher(Server, "alice", "Alice-Pass2", null);
            // An email domain with no registered server gives false rather than an exception.
            Assert.False(steps.SetPassword("alice@elsewhere.test", "Alice-Pass3"));
        }

        [Fact]
        public void ResetPasswordSetsItAndUnlocks()
        {
            new ActiveDirectoryUserMethods().ResetPassword(User("sam").Path, "Sam-Pass2");
            ActiveDirectoryMethods.GetSearcher(Server, "sam", "Sam-Pass2", null);
            // The reset must also leave lockoutTime at 0, which is how the unlock is checked.
            Assert.Contains(ActiveDirectoryUserSteps.FindUserByProperty(Server, Admin, AdminPassword, "lockoutTime", "0"), u => u.SAMAccountName == "sam");
        }
    }
}
