/*
 * Common base for the directory objects this library returns. Each subclass constructor first runs
 * this one on an LDAP SearchResult, then reads its own extra attributes through
 * GetPropertyFromSearchResult. Every public field is a data contract member, so results can be
 * serialized.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.Serialization;



namespace ActiveDirectory
{
    [DataContract]
    public abstract class ADEntity
    {
        [DataMember]
        public string DN { get; set; }
        [DataMember]
        public string CN { get; set; }
        [DataMember]
        public string SN { get; set; }
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }

        public ADEntity(){}

        public ADEntity(SearchResult adSearchResult)
        {
            // Path is the hit's own ADsPath. GetSearcher can later bind to it to search beneath
            // this object.
            this.Path = adSearchResult.Path;
            this.DN = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "distinguishedname");
            this.Name = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "name");
            this.SN = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "sn");
        }
    }
}
