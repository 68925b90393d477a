// Stand-in for the workflow platform that loads this module: its registered directory servers.
// Whoever hosts the platform (here, a test or a run) fills ActiveDirectoryUtilities.Servers.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace DecisionsFramework.ServiceLayer.Services.Accounts.ActiveDirectory
{
    public class ActiveDirectoryServerRegistation
    {
        public string DomainName { get; set; }
        public string DomainLoginPrefix { get; set; }
        public string DefaultEmailDomain { get; set; }
        public string ServerAddress { get; set; }
        public string AccountName { get; set; }
        public string AccountPassword { get; set; }

        // Binds to the server with the platform's account, finds the user by sAMAccountName and sets the password.
        public bool SetUserPassword(string userName, string password)
        {
            DirectorySearcher searcher = new DirectorySearcher();
            searcher.SearchRoot = new DirectoryEntry("LDAP://" + ServerAddress, AccountName, AccountPassword);
            searcher.Filter = "(sAMAccountName=" + userName + ")";
            SearchResult user = searcher.FindOne();
            if (user == null)
                return false;
            new DirectoryEntry(user.Path, AccountName, AccountPassword).Invoke("SetPassword", password);
            return true;
        }
    }

    public class ActiveDirectoryUtilities
    {
        public static List<ActiveDirectoryServerRegistation> Servers { get; } = new List<ActiveDirectoryServerRegistation>();

        public ActiveDirectoryServerRegistation GetServerByUserName(string userName)
        {
            return Servers.FirstOrDefault(s =>
                userName.StartsWith(s.DomainName, StringComparison.OrdinalIgnoreCase)
                || userName.StartsWith(s.DomainLoginPrefix, StringComparison.OrdinalIgnoreCase)
                || userName.EndsWith("@" + s.DefaultEmailDomain, StringComparison.OrdinalIgnoreCase));
        }
    }
}
