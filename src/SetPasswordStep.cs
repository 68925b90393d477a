/*
 * Flow step that resets a directory user's password. Run reads the two inputs declared by
 * InputData and finds the registered server for the login. It then normalises the name the same
 * way ActiveDirectoryUserSteps.SetPassword does and calls the server's SetUserPassword. The result
 * names one of the outcomes declared in OutcomeScenarios, and the failure result carries a string
 * under the data name that outcome declares.
 */
using DecisionsFramework;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using DecisionsFramework.Design.Flow;
using DecisionsFramework.Design.Flow.CoreSteps;
using DecisionsFramework.Design.Flow.Mapping;
using DecisionsFramework.ServiceLayer.Services.Accounts.ActiveDirectory;


namespace ActiveDirectory
{
    [AutoRegisterStep("Set New Password", "Integration/Active Directory/Users" )]
    [AutoRegisterAgentFlowElementStep("Set New Password", "Integration/Active Directory/Users")]
    public class SetPasswordStep : ISyncStep, IDataConsumer, IDataProducer
    {
        private static Log log = new Log("Active Directory");

        public ResultData Run(StepStartData data)
        {
            // These keys are the names InputData declares, so renaming one without the other
            // breaks the lookup.
            string UserName = (string)data.Data["User Name"];
            string Pwd = (string)data.Data["New Password"];
            
            ActiveDirectoryUtilities system = new ActiveDirectoryUtilities();
            ActiveDirectoryServerRegistation server = system.GetServerByUserName(UserName);
            if (server != null)
            {
                string casedUserName = UserName;
                if (UserName.StartsWith(server.DomainName, StringComparison.OrdinalIgnoreCase) ||
                    UserName.StartsWith(server.DomainLoginPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    casedUserName = UserName.Substring(UserName.IndexOf("\\") + 1);
                }
                if (UserName.Contains(server.DefaultEmailDomain))
                {
                    int atIndex = UserName.IndexOf('@');
                    if (atIndex >= 0)
                        casedUserName = UserName.Substring(0, atIndex);
                }
                log.LogDebug("Resetting password for user: {0}", casedUserName);
                bool resetResult = server.SetUserPassword(casedUserName, Pwd);
                if (!resetResult)
                {
                    log.LogWarn("AD password reset for user {0} did not succeed.", casedUserName);

                    // Both failure paths leave through Failed. A reset that returned false and a
                    // missing server differ only in the message text.
                    return new ResultData("Failed", new Dictionary<string, object> { { "Error Message", "Password reset did not succeed for this user." } });
                }
            }
            else
            {
                string error = "Server could not be found for this user.";
                
                log.LogWarn("Trying to do an AD password reset for a user but no matching AD server could be found.");

                return new ResultData("Failed", new Dictionary<string, object> { { "Error Message", error } });
            }
            
            return new ResultData("Done");
        }
        /// <summary>
        /// The outcome names and the Error Message data name must stay in step with the ResultData
        /// values Run returns.
        /// </summary>
        public OutcomeScenarioData[] OutcomeScenarios
        {
            get
            {
                return new OutcomeScenarioData[] { 
                    new OutcomeScenarioData("Done"),
                    new OutcomeScenarioData("Failed", new DataDescription(typeof(string), "Error Message"))
                };
            }
        }

        public DataDescription[] InputData
        {
            get
            {
                return new DataDescription[]{
                    new DataDescription(typeof(string), "User Name"),
                    new DataDescription(typeof(string), "New Password")
                };
            }
        }
    }
}
