using System;
using System.IO;

namespace BelviLix.Plugins.Models
{
    public class InstallationInfo
    {
        private static readonly InstallationInfo instance = new InstallationInfo();

        private InstallationInfo()
        {
        }

        public static InstallationInfo GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The folder the library's assembly is installed in, also when the host runs a shadow copy.
        /// </summary>
        public string GetInstallationDirectory()
        {
            return Path.GetDirectoryName(new Uri(typeof(InstallationInfo).Assembly.CodeBase).LocalPath);
        }

        public Version GetApplicationVersion()
        {
            return typeof(InstallationInfo).Assembly.GetName().Version;
        }
    }
}
