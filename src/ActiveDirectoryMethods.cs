/*
 * Shared directory helpers for the step classes. GetSearcher binds a DirectoryEntry with the
 * caller's credentials and returns a DirectorySearcher rooted there. ListAllGroups and ListAllOUs
 * then set a filter and subtree scope on that searcher, run it, and turn each SearchResult into an
 * entity whose constructor reads values back through GetPropertyFromSearchResult. The domain and
 * controller enumerations use the current process's forest and domain, not any passed credentials.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

namespace ActiveDirectory
{
    public class ActiveDirectoryMethods
    {
        #region Miscellaneous
        /// <summary>
        /// Resolves the given name through the domain locator and returns the domain's DNS name.
        /// Any lookup exception propagates to the caller.
        /// </summary>
        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            string ldapDomain = null;
            try
            {
                DirectoryContext objContext =
                    new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
                Domain objDomain = Domain.GetDomain(objContext);
                ldapDomain = objDomain.Name;
            }
            catch (DirectoryServicesCOMException)
            {
                throw;
            }
            return ldapDomain;
        }

        public static System.Collections.ArrayList EnumerateDomains()
        {
            System.Collections.ArrayList list = new ArrayList();
            Forest currentForest = Forest.GetCurrentForest();
            DomainCollection myDomains = currentForest.Domains;
            foreach (Domain objDomain in myDomains)
            {
                list.Add(objDomain.Name);
            }
            return list;
        } //end EnumerateDomains

        public static System.Collections.ArrayList EnumerateDomainControllers()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            Domain currentDomain = Domain.GetCurrentDomain();
            foreach (DomainController objDomainController in currentDomain.DomainControllers)
            {
                list.Add(objDomainController.Name);
            }
            return list;
        }

        /// <summary>
        /// Prepends the LDAP scheme, so objectPath must be a bare path such as a distinguished
        /// name, not a full ADsPath.
        /// </summary>
        public static bool Exists(string objectPath)
        {
            return DirectoryEntry.Exists("LDAP://" + objectPath);
        }

        #endregion
        #region Search
        /// <summary>
        /// Sets the filter and scope on the searcher it is given, so the caller's searcher keeps
        /// them afterwards. The result collection is disposed on return, after every hit has been
        /// copied into an ADGroup.
        /// </summary>
        public static ADGroup[] ListAllGroups(DirectorySearcher ds)
        {
            try
            {
                ds.Filter = "(&(objectClass=group))";

                ds.SearchScope = SearchScope.Subtree;

                using SearchResultCollection resultsHolder = ds.FindAll();

                List<ADGroup> resultingADGroups = new List<ADGroup>();

                foreach (SearchResult sr in resultsHolder)
                    resultingADGroups.Add(new ADGroup(sr));

                return resultingADGroups.ToArray();
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        public static ADOrgUnit[] ListAllOUs(DirectorySearcher ds)
        {
            List<ADOrgUnit> resultingADOrgUnits = new List<ADOrgUnit>();
            try
            {
                ds.Filter = "(&(objectClass=organizationalUnit))";

                ds.SearchScope = SearchScope.Subtree;

                using SearchResultCollection resultsHolder = ds.FindAll();

                foreach (SearchResult sr in resultsHolder)
                {
                    resultingADOrgUnits.Add(new ADOrgUnit(sr));
                }
                return resultingADOrgUnits.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the string form of the first value, so multi-valued attributes lose everything
        /// after index 0. Returns an empty string, never null, when the attribute is absent.
        /// </summary>
        public static string GetPropertyFromSearchResult(SearchResult adSearchResult, string propertyName)
        {
            if (adSearchResult.Properties.Contains(propertyName))
                return adSearchResult.Properties[propertyName][0].ToString();
            else
                return string.Empty;
        }
        #endregion

        /// <summary>
        /// Binds by prefixing the LDAP scheme to objectDn, then renames the object to CN=newName
        /// inside its current container. newName is used as given, so it must already be escaped
        /// for a distinguished name.
        /// </summary>
        public static void Rename(string objectDn, string newName)
        {
            DirectoryEntry obj = new DirectoryEntry("LDAP://" + objectDn);
            obj.Rename("CN=" + newName);
        }

        /// <summary>
        /// With no entity, the root is the server's default LDAP path; with one, the search is
        /// rooted at that entity's Path so results come from beneath it. The same credentials are
        /// used for either bind.
        /// </summary>
        public static DirectorySearcher GetSearcher(string serverIp, string userName, string userPassword, ADEntity entityToSearchThrough)
        {
            DirectorySearcher searcher = new DirectorySearcher();
            DirectoryEntry de;

            if (entityToSearchThrough == null)
                de = new DirectoryEntry(
                    string.Format("LDAP://{0}", serverIp),
                    userName, userPassword);
            else
                de = new DirectoryEntry(entityToSearchThrough.Path, userName, userPassword);

            string s;
            try
            {
                s = de.Properties["distinguishedName"].Value.ToString();
            }
            catch
            {
                s = "";
            }

            searcher.SearchRoot = de;
            // Running one query forces the bind, so bad credentials or an unreachable server throw
            // here rather than on the caller's first search. The query's result is discarded.
            searcher.FindOne();
            return searcher;
        }
    }
}
