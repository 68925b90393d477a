/*
 * Organizational unit built by ListAllOUs from each search hit. The base fields are filled first,
 * then the creation time and the ou attribute, each kept as the string form of its first value.
 */
using System.DirectoryServices;
using System.Runtime.Serialization;

namespace ActiveDirectory
{
    [DataContract]
    public class ADOrgUnit : ADEntity
    {
        public ADOrgUnit() { }

        public ADOrgUnit(SearchResult adSearchResult)
            : base(adSearchResult)
        {
            this.WhenCreated = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "whencreated");
            this.OU = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "ou");
        }

        [DataMember]
        public string WhenCreated { get; set; }
        [DataMember]
        public string OU { get; set; }
    }
}
