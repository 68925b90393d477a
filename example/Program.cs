// The start: plays the platform's part in loading the module, which validates the module's licence first.
// This stand-in platform is not on a temporary licence and holds no module licences.
using System;
using ActiveDirectory;
using DecisionsFramework;
using DecisionsFramework.ServiceLayer.Services.Content;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            try
            {
                new ActiveDirectoryInitializer().ValidateLicenseData(false, new ModuleLicenseDetail[0]);
            }
            catch (LicensePolicyExceededException e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            Console.WriteLine("The module is loaded.");
        }
    }
}
