using System.Reflection;

namespace Tools.ModelExchanger.Plugins.Common.Version
{
    public static class VersionHelper
    {
        /// <summary>
        /// The informational version of the assembly, or its assembly version when it has none.
        /// </summary>
        public static string GetVersion(Assembly assembly)
        {
            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString()
                ?? string.Empty;
        }
    }
}
