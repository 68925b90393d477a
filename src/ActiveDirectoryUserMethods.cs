/*
 * Account operations and user searches. Enable, Disable, Unlock and ResetPassword each bind a
 * DirectoryEntry to userDn as given, change attributes and commit. The searches set a filter on a
 * searcher built elsewhere, make it load a fixed attribute list, and wrap each hit in an ADUser.
 */
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace ActiveDirectory
{
    public class ActiveDirectoryUserMethods
    {
        /// <summary>
        /// userDn goes to DirectoryEntry unchanged, so it must be a full ADsPath that includes the
        /// LDAP scheme, unlike the paths Rename and Exists take.
        /// </summary>
        public void Enable(string userDn)
        {
            try
            {
                using DirectoryEntry uEntry = new DirectoryEntry(userDn);
                int val = (int)uEntry.Properties["userAccountControl"].Value;
                // Clearing bit 0x2, the account-disabled flag, leaves the other flags alone: 514
                // becomes 512.
                uEntry.Properties["userAccountControl"].Value = val & ~0x2;
                uEntry.CommitChanges();
                uEntry.Close();
            }
            catch (DirectoryServicesCOMException) { throw; }
        }

        public void Disable(string userDn)
        {
            try
            {
                using DirectoryEntry uEntry = new DirectoryEntry(userDn);
                int val = (int)uEntry.Properties["userAccountControl"].Value;
                // Setting bit 0x2 disables the account, and repeating it changes nothing: both 512
                // and 514 become 514.
                uEntry.Properties["userAccountControl"].Value = val | 0x2;
                uEntry.CommitChanges();
                uEntry.Close();
            }
            catch (DirectoryServicesCOMException) { throw; }
        }

        public void Unlock(string userDn)
        {
            try
            {
                using DirectoryEntry uEntry = new DirectoryEntry(userDn);
                // A lockoutTime of zero marks the account as no longer locked out.
                uEntry.Properties["LockOutTime"].Value = 0;
                uEntry.CommitChanges();
                uEntry.Close();
            }
            catch (DirectoryServicesCOMException) { throw; }
        }

        public void ResetPassword(string userDn, string password)
        {
            using DirectoryEntry uEntry = new DirectoryEntry(userDn);
            // SetPassword is invoked on the native ADSI object and takes effect on the server by
            // itself. The CommitChanges call below is what writes the lockoutTime change.
            uEntry.Invoke("SetPassword", new object[] { password });
            uEntry.Properties["LockOutTime"].Value = 0;//unlock the account
            uEntry.CommitChanges();
            uEntry.Close();
        }

        public static ADUser[] SearchUserByName(DirectorySearcher searcher, string userName)
        {
            List<ADUser> result = new List<ADUser>();
            // anr asks the directory for ambiguous name resolution, matching the text against
            // several naming attributes at once. The objectCategory term limits results to person
            // objects. For example, input a(b) becomes anr=a\28b\29.
            searcher.Filter = string.Format("(&(objectCategory=person)(anr={0}))", EscapeFilterValue(userName));
            SetupSearcherPropertiesForUser(searcher);
            using SearchResultCollection results = searcher.FindAll();
            foreach (SearchResult sr in results)
                result.Add(new ADUser(sr));
            return result.ToArray();
        }

        public static ADUser[] SearchUsersByProperty(DirectorySearcher searcher, string propertyName, string propertyValue)
        {
            List<ADUser> result = new List<ADUser>();
            // Only the value is escaped; propertyName is inserted as passed, so it must be a valid
            // attribute name.
            searcher.Filter = string.Format("(&(objectCategory=person)({0}={1}))", propertyName, EscapeFilterValue(propertyValue));
            SetupSearcherPropertiesForUser(searcher);
            using SearchResultCollection results = searcher.FindAll();
            foreach (SearchResult sr in results)
                result.Add(new ADUser(sr));
            return result.ToArray();
        }

        /// <summary>
        /// Escapes backslash, both parentheses and NUL as a backslash plus two hex digits, so a
        /// value cannot close or nest filter terms. An asterisk passes through and still acts as a
        /// wildcard. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds to the searcher's existing list rather than replacing it. Once the list is
        /// non-empty, only these attributes come back, so any attribute ADUser reads that is not
        /// listed here, such as sn, ends up empty.
        /// </summary>
        private static void SetupSearcherPropertiesForUser(DirectorySearcher searcher)
        {
            searcher.PropertiesToLoad.Add("givenname");
            searcher.PropertiesToLoad.Add("samaccountname");
            searcher.PropertiesToLoad.Add("cn");
            searcher.PropertiesToLoad.Add("pwdlastset");
            searcher.PropertiesToLoad.Add("whencreated");
            searcher.PropertiesToLoad.Add("badpwdcount");
            searcher.PropertiesToLoad.Add("displayname");
            searcher.PropertiesToLoad.Add("lastlogon");
            searcher.PropertiesToLoad.Add("samaccounttype");
            searcher.PropertiesToLoad.Add("countrycode");
            searcher.PropertiesToLoad.Add("objectguid");
            searcher.PropertiesToLoad.Add("usnchanged");
            searcher.PropertiesToLoad.Add("whenchanged");
            searcher.PropertiesToLoad.Add("name");
            searcher.PropertiesToLoad.Add("objectsid");
            searcher.PropertiesToLoad.Add("logoncount");
            searcher.PropertiesToLoad.Add("badpasswordtime");
            searcher.PropertiesToLoad.Add("accountexpires");
            searcher.PropertiesToLoad.Add("primarygroupid");
            searcher.PropertiesToLoad.Add("objectcategory");
            searcher.PropertiesToLoad.Add("userprincipalname");
            searcher.PropertiesToLoad.Add("useraccountcontrol");
            searcher.PropertiesToLoad.Add("dscorepropagationdata");
            searcher.PropertiesToLoad.Add("distinguishedname");
            searcher.PropertiesToLoad.Add("objectclass");
            searcher.PropertiesToLoad.Add("usncreated");
            searcher.PropertiesToLoad.Add("adspath");
            searcher.PropertiesToLoad.Add("lastlogoff");
            searcher.PropertiesToLoad.Add("instancetype");
            searcher.PropertiesToLoad.Add("codepage");
        }

        public static ADUser[] GetAllUsersIn(DirectorySearcher searcher)
        {
            List<ADUser> result = new List<ADUser>();
            // Matches objectCategory=user, whereas the two searches above match person.
            searcher.Filter = "(objectCategory=user)";
            SetupSearcherPropertiesForUser(searcher);
            using SearchResultCollection results = searcher.FindAll();
            foreach (SearchResult sr in results)
                result.Add(new ADUser(sr));
            return result.ToArray();
        }
    }
}
