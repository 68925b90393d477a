// Stand-in for the System.DirectoryServices client classes, only the members the module calls,
// working on the in-memory directory (InMemoryDirectory.cs) in place of a domain controller.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// Each entry binds afresh on every Properties read, commit, rename and password set, whereas
    /// the library binds once and reuses its cached object. Writes wait in the entry's changes map
    /// until CommitChanges stores each one as a single value, or removes it when the value is null.
    /// </summary>
    public class DirectoryServicesCOMException : COMException
    {
        public DirectoryServicesCOMException(string message) : base(message) { }
    }

    public enum SearchScope { Base, OneLevel, Subtree }

    // LDAP://host/DN, LDAP://host or LDAP://DN.
    public class DirectoryEntry : IDisposable
    {
        private readonly string host, userName, password;
        private string dn;
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DirectoryEntry(string path) : this(path, null, null) { }

        public DirectoryEntry(string path, string username, string password)
        {
            string rest = path.Substring("LDAP://".Length);
            int slash = rest.IndexOf('/');
            host = slash >= 0 ? rest.Substring(0, slash) : rest.Contains('=') ? null : rest;
            dn = slash >= 0 ? rest.Substring(slash + 1) : host == null ? rest : null;
            userName = username;
            this.password = password;
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(Bind(), changes); }
        }

        // LDAP://host names the domain root.
        private string DN
        {
            get { return dn ?? InMemoryDirectory.RootDN; }
        }

        internal DirectoryObject Bind()
        {
            InMemoryDirectory.Bind(userName, password);
            return InMemoryDirectory.Get(DN);
        }

        internal string PathOf(string entryDn)
        {
            return "LDAP://" + (host == null ? "" : host + "/") + entryDn;
        }

        public void CommitChanges()
        {
            DirectoryObject entry = Bind();
            foreach (KeyValuePair<string, object> change in changes)
                if (change.Value == null)
                    entry.Remove(change.Key);
                else
                    entry[change.Key] = new List<object> { change.Value };
            changes.Clear();
        }

        // newName is the new relative name, e.g. CN=New Name; entries below follow.
        public void Rename(string newName)
        {
            DirectoryObject entry = Bind();
            string oldDn = entry.DN, newDn = newName + oldDn.Substring(oldDn.IndexOf(','));
            string[] rdn = newName.Split('=', 2);
            entry[rdn[0]] = new List<object> { rdn[1] };
            entry["name"] = new List<object> { rdn[1] };
            foreach (DirectoryObject e in InMemoryDirectory.Entries.Where(e => e == entry || e.DN.EndsWith("," + oldDn, StringComparison.OrdinalIgnoreCase)))
                e["distinguishedName"] = new List<object> { e.DN.Substring(0, e.DN.Length - oldDn.Length) + newDn };
            dn = newDn;
        }

        public object Invoke(string methodName, params object[] args)
        {
            // Only SetPassword is supported and any other method name throws
            // NotSupportedException, while the library passes any name on to the underlying
            // directory object.
            if (methodName != "SetPassword")
                throw new NotSupportedException(methodName);
            DirectoryObject entry = Bind();
            entry["unicodePwd"] = new List<object> { args[0] };
            entry["pwdLastSet"] = new List<object> { DateTime.UtcNow.ToFileTimeUtc() };
            return null;
        }

        public void Close() { }

        public void Dispose() { }

        public static bool Exists(string path)
        {
            // Only the DN is looked up: the host is dropped and no credentials are checked,
            // whereas the library binds to the full path.
            return InMemoryDirectory.Find(new DirectoryEntry(path).DN) != null;
        }
    }

    public class PropertyCollection
    {
        private readonly DirectoryObject entry;
        private readonly Dictionary<string, object> changes;

        internal PropertyCollection(DirectoryObject entry, Dictionary<string, object> changes)
        {
            this.entry = entry;
            this.changes = changes;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(entry, changes, propertyName); }
        }
    }

    // Value: null, the one value, or an array of them; a set is written by CommitChanges.
    public class PropertyValueCollection
    {
        private readonly DirectoryObject entry;
        private readonly Dictionary<string, object> changes;
        private readonly string name;

        internal PropertyValueCollection(DirectoryObject entry, Dictionary<string, object> changes, string name)
        {
            this.entry = entry;
            this.changes = changes;
            this.name = name;
        }

        public object Value
        {
            get
            {
                if (changes.TryGetValue(name, out object value))
                    return value;
                object[] values = entry.ValuesOf(name).ToArray();
                return values.Length == 0 ? null : values.Length == 1 ? values[0] : values;
            }
            set { changes[name] = value; }
        }
    }

    public class DirectorySearcher
    {
        public DirectoryEntry SearchRoot { get; set; }
        public string Filter { get; set; } = "(objectClass=*)";
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;
        public StringCollection PropertiesToLoad { get; } = new StringCollection();

        public SearchResultCollection FindAll()
        {
            List<string> propertiesToLoad = PropertiesToLoad.Cast<string>().ToList();
            // SearchRoot must be set here, since a null one fails at Bind, whereas the library
            // searches the current domain when it is null.
            return new SearchResultCollection(InMemoryDirectory.Search(SearchRoot.Bind().DN, SearchScope, Filter)
                .Select(e => new SearchResult(SearchRoot.PathOf(e.DN), e, propertiesToLoad)).ToList());
        }

        public SearchResult FindOne()
        {
            return FindAll().FirstOrDefault();
        }
    }

    public class SearchResultCollection : ReadOnlyCollection<SearchResult>, IDisposable
    {
        internal SearchResultCollection(IList<SearchResult> results) : base(results) { }

        public void Dispose() { }
    }

    public class SearchResult
    {
        // Only the properties to load, when there are any, and adspath; never the password.
        internal SearchResult(string path, DirectoryObject entry, List<string> propertiesToLoad)
        {
            Path = path;
            foreach (KeyValuePair<string, List<object>> attribute in entry)
                if (!attribute.Key.Equals("unicodePwd", StringComparison.OrdinalIgnoreCase)
                    && (propertiesToLoad.Count == 0 || propertiesToLoad.Contains(attribute.Key, StringComparer.OrdinalIgnoreCase)))
                    Properties[attribute.Key] = attribute.Value.ToArray();
            Properties["adspath"] = new object[] { path };
        }

        public string Path { get; }
        public ResultPropertyCollection Properties { get; } = new ResultPropertyCollection();
    }

    public class ResultPropertyCollection : Dictionary<string, object[]>
    {
        public ResultPropertyCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        public bool Contains(string propertyName)
        {
            return ContainsKey(propertyName);
        }
    }
}
