/*
 * User flow steps. FindUserByProperty builds a searcher rooted at the server's default path and
 * passes it to SearchUsersByProperty. SetPassword finds the registered directory server for a
 * login, strips the domain or mail-domain part from the name, and asks that server to set the
 * password. CreateUser saves a new enabled account from an ADUser's fields.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.ComponentModel;
using DecisionsFramework;
using DecisionsFramework.Design.Flow;
using DecisionsFramework.ServiceLayer.Services.Accounts.ActiveDirectory;

namespace ActiveDirectory
{
    [AutoRegisterMethodsOnClass(true, "Integration/Active Directory/Users")]
    public class ActiveDirectoryUserSteps
    {
        private static Log log = new Log("Active Directory");

        public static ADUser[] FindUserByProperty(string serverIp, string userName, string pwd, string propertyName, string propertyValue)
        {
            DirectorySearcher ds = ActiveDirectoryMethods.GetSearcher(serverIp, userName, pwd, null);
            return ActiveDirectoryUserMethods.SearchUsersByProperty(ds, propertyName, propertyValue);
        }
        /// <summary>
        /// Excluded from automatic step registration; SetPasswordStep offers the same reset as a
        /// step with its own outcomes.
        /// </summary>
        [ExcludeMethodOnAutoRegister]
        public bool SetPassword(string userName, string pwd)
        {
            ActiveDirectoryUtilities system = new ActiveDirectoryUtilities();
            ActiveDirectoryServerRegistation server = system.GetServerByUserName(userName);
            if (server != null)
            {
                string casedUserName = userName;
                if (userName.StartsWith(server.DomainName, StringComparison.OrdinalIgnoreCase) ||
                    userName.StartsWith(server.DomainLoginPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    casedUserName = userName.Substring(userName.IndexOf("\\") + 1);
                }
                // A mail-style login is cut at the first @, so user1@ followed by the mail domain
                // becomes user1. This check runs after the backslash step and overrides its
                // result.
                if (userName.Contains(server.DefaultEmailDomain))
                {
                    int atIndex = userName.IndexOf('@');
                    if (atIndex >= 0)
                        casedUserName = userName.Substring(0, atIndex);
                }
                log.LogDebug("Resetting password for user: {0}", casedUserName);
                return server.SetUserPassword(casedUserName, pwd);
            }
            else
            {
                log.LogWarn("Trying to do an AD password reset for a user but no matching AD server could be found.");
                return false;
            }
        }

        /// <summary>
        /// Name receives newUser.Name, which for search results holds the given name. Email and
        /// TelephoneNumber come from fields the search constructor never fills, so callers must
        /// supply them.
        /// </summary>
        public static void CreateUser(string serverIpOrDomain, string optionalContainer, string userName, string pwd, ADUser newUser)
        {
            using PrincipalContext ctx = new PrincipalContext(ContextType.Domain, serverIpOrDomain, optionalContainer, userName, pwd);
            using UserPrincipal newUserP = new UserPrincipal(ctx);
            newUserP.Name = newUser.Name; //firstname
            newUserP.SamAccountName = newUser.SAMAccountName; // login name
            newUserP.EmailAddress = newUser.Email;
            newUserP.Description = newUser.Description;
            newUserP.Enabled = true;
            newUserP.VoiceTelephoneNumber = newUser.TelephoneNumber;
            newUserP.Save();
        }
    }
}
