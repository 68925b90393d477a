// Stand-in for the domain controller: an in-memory directory that the directory client stand-ins work on.
// Loaded once per process from the LDIF file that AD_DIRECTORY_LDIF names, else from directory.ldif beside the build.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    // One entry: its attributes by name, in any case, each with its values.
    internal class DirectoryObject : Dictionary<string, List<object>>
    {
        public DirectoryObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public string DN
        {
            get { return (string)this["distinguishedName"][0]; }
        }

        public IEnumerable<object> ValuesOf(string name)
        {
            return TryGetValue(name, out List<object> values) ? values : Enumerable.Empty<object>();
        }

        public bool Has(string name, string value)
        {
            return ValuesOf(name).Any(v => value.Equals(v as string, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal static class InMemoryDirectory
    {
        private static readonly string[] AnrAttributes = { "displayName", "givenName", "sn", "name", "sAMAccountName" };

        internal static readonly List<DirectoryObject> Entries =
            Load(Environment.GetEnvironmentVariable("AD_DIRECTORY_LDIF") ?? Path.Combine(AppContext.BaseDirectory, "directory.ldif"));

        // The first entry is the domain root.
        internal static string RootDN
        {
            get { return Entries[0].DN; }
        }

        internal static string DomainName
        {
            get { return string.Join(".", RootDN.Split(',').Select(p => p.Trim()).Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3))); }
        }

        // A dn: line, then attribute: value lines; a blank line ends an entry.
        private static List<DirectoryObject> Load(string file)
        {
            List<DirectoryObject> entries = new List<DirectoryObject>();
            DirectoryObject entry = null;
            foreach (string line in File.ReadLines(file).Where(l => !l.StartsWith("#")))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    entry = null;
                    continue;
                }
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (name == "dn")
                {
                    entry = new DirectoryObject();
                    entries.Add(entry);
                    name = "distinguishedName";
                }
                if (!entry.ContainsKey(name))
                    entry[name] = new List<object>();
                // As ADSI hands them back.
                entry[name].Add(name.Equals("userAccountControl", StringComparison.OrdinalIgnoreCase) || name.Equals("groupType", StringComparison.OrdinalIgnoreCase)
                    ? int.Parse(value)
                    : name.Equals("pwdLastSet", StringComparison.OrdinalIgnoreCase) ? long.Parse(value) : (object)value);
            }
            return entries;
        }

        internal static DirectoryObject Find(string dn)
        {
            return Entries.FirstOrDefault(e => e.DN.Equals(dn, StringComparison.OrdinalIgnoreCase));
        }

        internal static DirectoryObject Get(string dn)
        {
            return Find(dn) ?? throw new DirectoryServicesCOMException("There is no such object on the server.");
        }

        internal static string Parent(string dn)
        {
            return dn.Substring(dn.IndexOf(',') + 1);
        }

        internal static void Add(DirectoryObject entry)
        {
            Get(Parent(entry.DN));
            if (Find(entry.DN) != null)
                throw new DirectoryServicesCOMException("The object already exists.");
            Entries.Add(entry);
        }

        // Checks a user name (sAMAccountName with or without DOMAIN\, userPrincipalName or DN) and password as a bind does;
        // no user name is the process's own account.
        internal static void Bind(string userName, string password)
        {
            if (userName == null)
                return;
            string account = userName.Substring(userName.IndexOf('\\') + 1);
            if (!Entries.Any(e => e.ValuesOf("unicodePwd").Contains(password)
                && (e.Has("sAMAccountName", account) || e.Has("userPrincipalName", userName) || e.Has("distinguishedName", userName))))
                throw new DirectoryServicesCOMException("The user name or password is incorrect.");
        }

        internal static List<DirectoryObject> Search(string baseDn, SearchScope scope, string filter)
        {
            int at = 0;
            Func<DirectoryObject, bool> match = Filter(filter, ref at);
            return Entries.Where(e => (scope == SearchScope.Base ? e.DN.Equals(baseDn, StringComparison.OrdinalIgnoreCase)
                : scope == SearchScope.OneLevel ? Parent(e.DN).Equals(baseDn, StringComparison.OrdinalIgnoreCase)
                : e.DN.Equals(baseDn, StringComparison.OrdinalIgnoreCase) || e.DN.EndsWith("," + baseDn, StringComparison.OrdinalIgnoreCase))
                && match(e)).ToList();
        }

        // An LDAP filter from the '(' at 'at' to its ')': &, |, !, and attribute=value with * substrings and \XX escapes.
        private static Func<DirectoryObject, bool> Filter(string filter, ref int at)
        {
            char op = filter[++at];
            if (op == '&' || op == '|' || op == '!')
            {
                List<Func<DirectoryObject, bool>> parts = new List<Func<DirectoryObject, bool>>();
                for (at++; filter[at] == '('; )
                    parts.Add(Filter(filter, ref at));
                at++;
                return op == '&' ? e => parts.All(p => p(e)) : op == '|' ? e => parts.Any(p => p(e)) : e => !parts[0](e);
            }
            int end = filter.IndexOf(')', at);
            string[] item = filter.Substring(at, end - at).Split('=', 2);
            at = end + 1;
            string attribute = item[0], value = item[1];
            // AD reads a class name as its default category, and anr as a prefix of the naming attributes.
            if (attribute.Equals("objectCategory", StringComparison.OrdinalIgnoreCase) && value.Equals("user", StringComparison.OrdinalIgnoreCase))
                value = "person";
            bool anr = attribute.Equals("anr", StringComparison.OrdinalIgnoreCase);
            string[] attributes = anr ? AnrAttributes : new[] { attribute };
            Regex pattern = new Regex("^" + string.Join(".*", value.Split('*').Select(p => Regex.Escape(
                Regex.Replace(p, @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString())))) + (anr ? "" : "$"),
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return e => attributes.Any(a => e.ValuesOf(a).Any(v => pattern.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture))));
        }
    }
}
