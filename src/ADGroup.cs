/*
 * Group result: the base constructor fills the shared fields, then this adds lastUSN, kept as text
 * like every other field and empty when absent.
 */
using System.Runtime.Serialization;
using System.DirectoryServices;

namespace ActiveDirectory
{
    [DataContract]
    public class ADGroup : ADEntity
    {
        [DataMember]
        public string LastUSN { get; set; }

        public ADGroup() { }

        public ADGroup(SearchResult adSearchResult)
            : base(adSearchResult)
        {
            this.LastUSN = ActiveDirectoryMethods.GetPropertyFromSearchResult(adSearchResult, "lastUSN");
        }
    }
}
