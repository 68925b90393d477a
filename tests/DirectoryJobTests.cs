/*
 * Runs the module's directory steps and methods against the in-memory directory, signing in with
 * TestDirectory's Server, Admin and AdminPassword and reading users back with User. Each write is
 * proven by a later listing, search or Exists call, and expected failures must surface as
 * DirectoryServicesCOMException.
 */
using System.DirectoryServices;
using System.Linq;
using Xunit;
using static ActiveDirectory.Tests.TestDirectory;

namespace ActiveDirectory.Tests
{
    public class DirectoryJobTests
    {
        [Fact]
        public void ListsGroupsByName()
        {
            ADGroup[] groups = ActiveDirectorySteps.ListGroupsInActiveDirectory(Server, Admin, AdminPassword);
            Assert.Contains(groups, g => g.Name == "Staff" && g.DN == "CN=Staff,CN=Users,DC=example,DC=com");
            // Only group entries may come back, so an object named Admin must not appear in the
            // list.
            Assert.DoesNotContain(groups, g => g.Name == "Admin");
        }

        [Fact]
        public void ListsOrgUnitsWithTheirNames()
        {
            ADOrgUnit unit = Assert.Single(ActiveDirectorySteps.ListOrgUnitInActiveDirectory(Server, Admin, AdminPassword));
            Assert.Equal("Sales", unit.OU);
            // WhenCreated is handed through as the directory's generalized-time text rather than
            // parsed into a date.
            Assert.Equal("20260801000000.0Z", unit.WhenCreated);
        }

        [Fact]
        public void CreatesAGroupThatListingFinds()
        {
            // The null argument here and the empty string given to CreateUser below cover both
            // empty forms of that argument.
            ActiveDirectorySteps.CreateGroup(Server, null, Admin, AdminPassword, "Testers", true, "QA");
            Assert.Contains(ActiveDirectorySteps.ListGroupsInActiveDirectory(Server, Admin, AdminPassword), g => g.Name == "Testers");
        }

        [Fact]
        public void CreatesAnEnabledUserThatSearchFinds()
        {
            ActiveDirectoryUserSteps.CreateUser(Server, "", Admin, AdminPassword,
                new ADUser { Name = "Dave", SAMAccountName = "dave", Email = "dave@example.com" });
            ADUser dave = User("dave");
            Assert.Equal("CN=Dave,CN=Users,DC=example,DC=com", dave.DN);
            // UserAccountControl comes back as text. 512 is the normal-account flag on its own,
            // and a disabled account reads 514, which is 512 plus the disable bit 2.
            Assert.Equal("512", dave.UserAccountControl);
        }

        [Fact]
        public void FindsAUserByAValueThatNeedsEscaping()
        {
            // In an LDAP filter value, the parentheses and the backslash must be written as \28,
            // \29 and \5c. Left raw, they would close the filter or start an escape, so a single
            // exact match shows the search escaped them.
            ADUser alice = Assert.Single(ActiveDirectoryUserSteps.FindUserByProperty(Server, Admin, AdminPassword, "description", "R&D (West)\\Lab"));
            Assert.Equal("alice", alice.SAMAccountName);
        }

        [Fact]
        public void SearchesByNameAndListsTheUsersUnderAnEntity()
        {
            DirectorySearcher searcher = ActiveDirectoryMethods.GetSearcher(Server, Admin, AdminPassword, null);
            Assert.Equal("alice", Assert.Single(ActiveDirectoryUserMethods.SearchUserByName(searcher, "ali")).SAMAccountName);

            ADOrgUnit sales = ActiveDirectorySteps.ListOrgUnitInActiveDirectory(Server, Admin, AdminPassword).Single();
            // Passing the unit as the search base limits GetAllUsersIn to the entries beneath it,
            // where only sam is expected.
            searcher = ActiveDirectoryMethods.GetSearcher(Server, Admin, AdminPassword, sales);
            Assert.Equal("sam", Assert.Single(ActiveDirectoryUserMethods.GetAllUsersIn(searcher)).SAMAccountName);
        }

        [Fact]
        public void DisablesEnablesAndUnlocksAUser()
        {
            ActiveDirectoryUserMethods methods = new ActiveDirectoryUserMethods();
            string carol = User("carol").Path;
            methods.Disable(carol);
            Assert.Equal("514", User("carol").UserAccountControl);
            methods.Enable(carol);
            Assert.Equal("512", User("carol").UserAccountControl);
            methods.Unlock(carol);
            Assert.Contains(ActiveDirectoryUserSteps.FindUserByProperty(Server, Admin, AdminPassword, "lockoutTime", "0"), u => u.SAMAccountName == "carol");

            string nobody = "LDAP://" + Server + "/CN=Nobody,CN=Users,DC=example,DC=com";
            // A DN with no object behind it must make each method fail rather than pass unnoticed.
            Assert.Throws<DirectoryServicesCOMException>(() => methods.Disable(nobody));
            Assert.Throws<DirectoryServicesCOMException>(() => methods.Enable(nobody));
            Assert.Throws<DirectoryServicesCOMException>(() => methods.Unlock(nobody));
        }

        [Fact]
        public void RenamesAnObjectThatExistsUnderItsNewName()
        {
            ActiveDirectoryMethods.Rename("CN=Erin,CN=Users,DC=example,DC=com", "Erin Evans");
            Assert.True(ActiveDirectoryMethods.Exists("CN=Erin Evans,CN=Users,DC=example,DC=com"));
            Assert.False(ActiveDirectoryMethods.Exists("CN=Erin,CN=Users,DC=example,DC=com"));
        }

        [Fact]
        public void NamesTheDomainItsForestAndItsControllers()
        {
            // The first label resolves to the DNS name in any case, and a name outside the forest
            // is refused.
            Assert.Equal("example.com", ActiveDirectoryMethods.FriendlyDomainToLdapDomain("EXAMPLE"));
            Assert.Throws<DirectoryServicesCOMException>(() => ActiveDirectoryMethods.FriendlyDomainToLdapDomain("elsewhere.test"));
            Assert.Equal(new object[] { "example.com" }, ActiveDirectoryMethods.EnumerateDomains().ToArray());
            // In the stub a controller's name is the machine name plus the domain, so only the
            // suffix is fixed.
            Assert.EndsWith(".example.com", (string)Assert.Single(ActiveDirectoryMethods.EnumerateDomainControllers().ToArray()));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            Assert.Throws<DirectoryServicesCOMException>(() => ActiveDirectorySteps.ListGroupsInActiveDirectory(Server, Admin, "wrong"));
        }
    }
}
