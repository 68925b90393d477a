// Stand-in for the workflow platform that loads this module: the licence and logging types the module uses, no more.
using System;

namespace DecisionsFramework
{
    /// <summary>
    /// Log formats each message with string.Format and writes it to the console with its level and
    /// logger name.
    /// </summary>
    public class ModuleLicenseDetail
    {
        public string ModuleName { get; set; }
    }

    public class Log
    {
        private readonly string name;

        public Log(string name)
        {
            this.name = name;
        }

        public void LogDebug(string format, params object[] args)
        {
            Write("DEBUG", format, args);
        }

        public void LogWarn(string format, params object[] args)
        {
            Write("WARN", format, args);
        }

        private void Write(string level, string format, object[] args)
        {
            Console.WriteLine("{0} [{1}] {2}", level, name, string.Format(format, args));
        }
    }
}

namespace DecisionsFramework.ServiceLayer
{
    public interface IModuleLicense
    {
        void ValidateLicenseData(bool isPlatformOnTempLicense, ModuleLicenseDetail[] moduleLicenses);
    }
}

namespace DecisionsFramework.ServiceLayer.Services.Content
{
    public class LicensePolicyExceededException : Exception
    {
        public LicensePolicyExceededException(string message) : base(message) { }
    }
}
