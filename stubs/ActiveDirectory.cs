// Stand-in for the System.DirectoryServices.ActiveDirectory classes, only the members the module calls:
// one forest of one domain, the in-memory directory's (InMemoryDirectory.cs), served by this machine.
using System.Collections.Generic;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Domain, forest and controller lookups always answer with the in-memory domain and never
    /// reach the network. Only GetDomain checks the name, and it throws
    /// DirectoryServicesCOMException where the library throws
    /// ActiveDirectoryObjectNotFoundException.
    /// </summary>
    public enum DirectoryContextType { Domain }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Domain
    {
        public string Name
        {
            get { return InMemoryDirectory.DomainName; }
        }

        public DomainControllerCollection DomainControllers
        {
            get { return new DomainControllerCollection { new DomainController() }; }
        }

        // Known by its DNS name or its first label, in any case.
        public static Domain GetDomain(DirectoryContext context)
        {
            string name = InMemoryDirectory.DomainName;
            if (!context.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && !context.Name.Equals(name.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                throw new DirectoryServicesCOMException("The specified domain either does not exist or could not be contacted.");
            return new Domain();
        }

        public static Domain GetCurrentDomain()
        {
            return new Domain();
        }
    }

    public class DomainController
    {
        public string Name
        {
            get { return Environment.MachineName.ToLowerInvariant() + "." + InMemoryDirectory.DomainName; }
        }
    }

    public class DomainCollection : List<Domain> { }

    public class DomainControllerCollection : List<DomainController> { }

    public class Forest
    {
        public DomainCollection Domains
        {
            get { return new DomainCollection { Domain.GetCurrentDomain() }; }
        }

        public static Forest GetCurrentForest()
        {
            return new Forest();
        }
    }
}
