// Stand-in for the System.DirectoryServices.AccountManagement classes, only the members the module calls,
// saving into the in-memory directory (InMemoryDirectory.cs) in place of a domain controller.
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Saving a principal writes its attributes straight into the in-memory directory under the
    /// context's container, CN=Users under the root when none is given. The context ignores its
    /// type and domain name, and Dispose does nothing, whereas the library connects to the named
    /// domain and frees that connection on dispose.
    /// </summary>
    public enum ContextType { Domain }

    // The value is the groupType flag that AD sets for the scope.
    public enum GroupScope { Local = 0x4 }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            InMemoryDirectory.Bind(userName, password);
            Container = string.IsNullOrEmpty(container) ? "CN=Users," + InMemoryDirectory.RootDN : container;
        }

        internal string Container { get; }

        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        private readonly PrincipalContext context;

        protected Principal(PrincipalContext context)
        {
            this.context = context;
        }

        public string Name { get; set; }
        public string SamAccountName { get; set; }
        public string Description { get; set; }

        public void Dispose() { }

        // Adds CN=Name under the context's container with these attributes and the common ones; empty ones are left out.
        protected void Save(Dictionary<string, object> attributes)
        {
            attributes["distinguishedName"] = "CN=" + Name + "," + context.Container;
            attributes["cn"] = attributes["name"] = Name;
            attributes["sAMAccountName"] = SamAccountName ?? Name;
            attributes["description"] = Description;
            DirectoryObject entry = new DirectoryObject();
            foreach (KeyValuePair<string, object> attribute in attributes.Where(a => a.Value != null))
                entry[attribute.Key] = attribute.Value as List<object> ?? new List<object> { attribute.Value };
            InMemoryDirectory.Add(entry);
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context) { }

        public GroupScope GroupScope { get; set; }
        public bool IsSecurityGroup { get; set; }

        public void Save()
        {
            Save(new Dictionary<string, object>
            {
                ["objectClass"] = new List<object> { "top", "group" },
                ["groupType"] = (int)GroupScope | (IsSecurityGroup ? unchecked((int)0x80000000) : 0),
            });
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        public string EmailAddress { get; set; }
        public string VoiceTelephoneNumber { get; set; }
        public bool Enabled { get; set; }

        public void Save()
        {
            Save(new Dictionary<string, object>
            {
                ["objectClass"] = new List<object> { "top", "person", "organizationalPerson", "user" },
                ["objectCategory"] = "person",
                ["mail"] = EmailAddress,
                ["telephoneNumber"] = VoiceTelephoneNumber,
                ["userAccountControl"] = Enabled ? 512 : 514,
                ["whenCreated"] = DateTime.UtcNow.ToString("yyyyMMddHHmmss.0Z"),
            });
        }
    }
}
