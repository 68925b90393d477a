using System.DirectoryServices;
using System.Runtime.Serialization;

namespace ActiveDirectory
{
    [DataContract]
    public class ADOrgUnit : ADEntity
    {
        public ADOrgUnit() { }

        public ADOrgUnit(SearchResult x)
            : base(x)
        {
            this.WhenCreated = ActiveDirectoryMethods.GetPropertyFromSearchResult(x, "whencreated");
            this.OU = ActiveDirectoryMethods.GetPropertyFromSearchResult(x, "ou");
        }

        [DataMember]
        public string WhenCreated { get; set; }
        [DataMember]
        public string OU { get; set; }
    }
}
