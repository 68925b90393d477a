/*
 * Flow steps registered under the Active Directory category. The two list steps build a searcher
 * from the server address and credentials with no starting entity, so they search the whole tree
 * below the server's default root. CreateGroup instead uses an account-management context and
 * saves a new group in the given container.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.ComponentModel;
using DecisionsFramework.Design.Flow;

namespace ActiveDirectory
{
    [AutoRegisterMethodsOnClass(true, "Integration/Active Directory")]
    public class ActiveDirectorySteps
    {
        public static ADGroup[] ListGroupsInActiveDirectory(string serverIp, string userName, string pwd)
        {
            DirectorySearcher ds = ActiveDirectoryMethods.GetSearcher(serverIp, userName, pwd, null);
            return ActiveDirectoryMethods.ListAllGroups(ds);
        }

        public static ADOrgUnit[] ListOrgUnitInActiveDirectory(string serverIp, string userName, string pwd)
        {
            DirectorySearcher ds = ActiveDirectoryMethods.GetSearcher(serverIp, userName, pwd, null);
            return ActiveDirectoryMethods.ListAllOUs(ds);
        }

        public static void CreateGroup(string serverIpOrDomain, string optionalContainer, string userName, string pwd, string newGroupName, bool isSecurityGroup, string description)
        {
            using PrincipalContext ctx = new PrincipalContext(ContextType.Domain, serverIpOrDomain, optionalContainer, userName, pwd);
            using GroupPrincipal group = new GroupPrincipal(ctx);

            // Every group this step creates gets domain-local scope. isSecurityGroup only chooses
            // between a security group and a distribution group.
            group.GroupScope = GroupScope.Local;
            group.Name = newGroupName;
            group.Description = description;
            group.IsSecurityGroup = isSecurityGroup;
            group.Save();
        }
    }
}
