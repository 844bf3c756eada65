using Microsoft.Win32;
using Tools.ModelExchanger.Plugins.Common.IO;

namespace Tools.ModelExchanger.Plugins.Common.Registry
{
    /// <summary>
    /// Reads the installations registered under HKEY_LOCAL_MACHINE\PathProvider.RegistryVBSEntry:
    /// one subkey per installation, holding its install directory and data drive. Windows only.
    /// </summary>
    public static class RegistryHelper
    {
        private const string InstallDirectoryValueName = "InstallDirectory";
        private const string DataDriveValueName = "DataDrive";

        /// <summary>
        /// Installation name and install directory of each registered installation.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetVBSInstallDirectoriesFromRegistry()
        {
            return ReadInstallationValues(InstallDirectoryValueName);
        }

        /// <summary>
        /// Installation name and data drive (for example "P:") of each registered installation.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetVBSDriveLettersFromRegistry()
        {
            return ReadInstallationValues(DataDriveValueName);
        }

        private static List<KeyValuePair<string, string>> ReadInstallationValues(string valueName)
        {
            var values = new List<KeyValuePair<string, string>>();
            using var root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PathProvider.RegistryVBSEntry);
            if (root == null)
            {
                return values;
            }

            foreach (var installation in root.GetSubKeyNames())
            {
                using var key = root.OpenSubKey(installation);
                if (key?.GetValue(valueName) is string value)
                {
                    values.Add(new KeyValuePair<string, string>(installation, value));
                }
            }

            return values;
        }
    }
}
