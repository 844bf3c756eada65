using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using Tools.Logging;

namespace Tools.ModelExchanger.Plugins.Common.IO
{
    /// <summary>
    /// Class for providing paths for various purposes.
    /// </summary>
    public static class PathProvider
    {
        /// <summary>
        /// Registry subkey path, relative to a hive that the caller opens.
        /// </summary>
        public const string RegistryVBSEntry = "SOFTWARE\\BelvoLin\\Tools";
        private const string AdditionalParameterRequiredMessage =
            "This PathType requires additional parameter.";
        private const string InvalidEnumValueMessage = "Invalid enum value:";

        /// <summary>
        /// API-independent directory name convention for logs
        /// </summary>
        public static string LogSubDirectory => "logs";

        /// <summary>
        /// API-independent directory name convention for plugins
        /// </summary>
        public static string PluginsSubDirectory => "plugins";

        /// <summary>
        /// API-independent directory Name convention for the content folder
        /// </summary>
        public static string ContentSubDirectory => "content";

        /// <summary>
        /// API-independent directory Name convention for the scripts folder
        /// </summary>
        public static string ScriptsSubDirectory => "scripts";

        /// <summary>
        /// API-independent directory Name convention for the cache folder
        /// </summary>
        public static string CacheSubDirectory => "cache";

        #region Base Path
        /// <summary>
        /// get the base path (the exe directory).
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The base path calculated from the install location.</returns>
        public static string GetBasePath(bool relative = false)
        {
            // Relative paths are relative to the exe folder, so the exe folder itself is the empty
            // string.
            if (relative)
            {
                return string.Empty;
            }

            using Process current = Process.GetCurrentProcess();
            using ProcessModule? mainModule = current.MainModule;
            // Returns an empty string when the main module or its file name is not available.
            return Path.GetDirectoryName(mainModule?.FileName) ?? "";
        }
        #endregion Base Path

        #region GetExePath
        /// <summary>
        /// Provides the exe path
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>exe path</returns>
        public static string GetExeFile(bool relative = false)
        {
            using ProcessModule? mainModule = Process.GetCurrentProcess().MainModule;
            // For a relative result, only the file name is returned, because the exe folder is the
            // reference point.
            return relative ? Path.GetFileName(mainModule?.FileName) ?? "" : mainModule?.FileName ?? "";
        }
        #endregion GetExePath

        /// <summary>
        /// Returns true on the first Allow rule for a group of the current user that grants every
        /// requested right. Deny rules are not checked, and rules that name the user directly
        /// rather than a group are never matched.
        /// </summary>
        public static bool DirectoryHasPermission(string path, FileSystemRights permission)
        {
            // Both explicit and inherited rules are included, and identities are given as SIDs so
            // they can be compared with identity.Groups, which also holds SIDs. Throws if the path
            // does not exist or its ACL cannot be read.
            AuthorizationRuleCollection? accessRules =
            new DirectoryInfo(path).GetAccessControl().GetAccessRules(
                true,
                true,
                typeof(SecurityIdentifier));

            WindowsIdentity? identity = WindowsIdentity.GetCurrent();
            foreach (FileSystemAccessRule? rule in accessRules)
            {
                if (rule == null || identity.Groups == null)
                {
                    continue;
                }

                if (!identity.Groups.Contains(rule.IdentityReference))
                {
                    continue;
                }

                // All requested bits must be present. For example, asking for
                // AppendData|CreateFiles needs a rule that grants both.
                if ((permission & rule.FileSystemRights) != permission)
                {
                    continue;
                }

                if (rule.AccessControlType != AccessControlType.Allow)
                {
                    continue;
                }

                return true;
            }
            return false;
        }

        #region GetLogsPath
        /// <summary>
        /// Helper method for log file location.
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The location of the logs directory</returns>
        public static string GetLogsPath(bool relative = false)
        {
            if (relative)
            {
                return LogSubDirectory;
            }

            // The "logs" default applies if reading the setting throws.
            string dir = LogSubDirectory;
            try
            {
                dir = GlobalSettingsManager.LoggingDirectory;
            }
            catch (Exception ex)
            {
                Log.Warn(Properties.Resources.LoggerName, ex.Message);
                dir = LogSubDirectory;
            }

            // If the setting holds an absolute path, Path.Combine returns it unchanged and the
            // base path is ignored.
            string logsDir = Path.Combine(GetBasePath(), dir ?? LogSubDirectory);
            string checkedDir = logsDir;

            // If the folder does not exist yet, the rights are checked on its nearest existing
            // parent, because that is where the folder would be created.
            while (!Directory.Exists(checkedDir) && Path.GetDirectoryName(checkedDir) is { } parent)
            {
                checkedDir = parent;
            }

            // Only if both checks pass is the local folder used. Otherwise the shared application
            // data folder is used, which keeps logs working when installed under a protected
            // folder such as Program Files.
            if (DirectoryHasPermission(checkedDir, FileSystemRights.AppendData) &&
                DirectoryHasPermission(checkedDir, FileSystemRights.CreateFiles))
            {
                return logsDir;
            }
            else
            {
                // The fallback is returned without checking its rights or whether it exists.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Properties.Resources.LibraryName), LogSubDirectory);
            }
        }
        #endregion GetLogsPath

        public static string GetConfigFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Resources.LibraryName);
        }

        #region GetLogPath

        /// <summary>
        ///  Helper method for log file location. Takes the plugin name as a parameter.
        /// </summary>
        /// <param name="pluginName">name of a plugin</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The location of the plugin log directory</returns>
        public static string GetLogPath(string pluginName, bool relative = false)
        {
            // With relative = true, this gives "logs\<pluginName>" regardless of the
            // LoggingDirectory setting.
            return Path.Combine(GetLogsPath(relative), pluginName);
        }
        #endregion GetLogPath

        public static string GetAssemblyPath(Assembly? assembly)
        {
            // For assemblies loaded from bytes, Location is an empty string.
            if (assembly is not null)
                return assembly.Location;

            return string.Empty;
        }

        #region GetPluginPath
        /// <summary>
        /// Helper method to provide plugin directory path.
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The location of the plugin path</returns>
        public static string GetPluginsPath(bool relative = false)
        {
            return Path.Combine(GetBasePath(relative), PluginsSubDirectory);
        }
        #endregion GetPluginPath

        /// <summary>
        /// Helper method to provide plugin (child) directory path according to the plugin name.
        /// </summary>
        /// <param name="pluginName">name of a plugin</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The location of the plugin (child) directory path</returns>
        public static string GetPluginPath(string pluginName, bool relative = false)
        {
            return Path.Combine(GetPluginsPath(relative), pluginName);
        }

        #region GetPluginContentPath
        /// <summary>
        /// Helper method to provide plugin content directory path.
        /// </summary>
        /// <param name="pluginName">name of a plugin</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The location of the plugin content directory path</returns>
        public static string GetContentPath(string pluginName, bool relative = false)
        {
            return Path.Combine(GetPluginPath(pluginName, relative), ContentSubDirectory);
        }
        #endregion GetPluginContentPath

        /// <summary>
        /// Helper method to provide plugin scripts directory path.
        /// </summary>
        /// <param name="pluginName">name of a plugin</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>Path to plugin scripts directory</returns>
        public static string GetScriptsPath(string pluginName, bool relative = false)
        {
            return Path.Combine(GetContentPath(pluginName, relative), ScriptsSubDirectory);
        }

        #region GetCachePath

        /// <summary>
        /// Provides path for cache directory.
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>Path to cache directory</returns>
        public static string GetCachePath(bool relative = false)
        {
            if (relative)
            {
                return CacheSubDirectory;
            }

            // Uses the same fallback rules as GetLogsPath, but the folder name is fixed and not
            // read from settings.
            string cacheDir = Path.Combine(GetBasePath(), CacheSubDirectory);
            string checkedDir = cacheDir;

            if (!Directory.Exists(cacheDir))
            {
                checkedDir = GetBasePath();
            }

            if (DirectoryHasPermission(checkedDir, FileSystemRights.AppendData) &&
                DirectoryHasPermission(checkedDir, FileSystemRights.CreateFiles))
            {
                return cacheDir;
            }
            else
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Properties.Resources.LibraryName), CacheSubDirectory);
            }
        }
        #endregion GetCachePath

        /// <summary>
        /// Helper method to provide cache directory path - required to store plugins specific data.
        /// </summary>
        /// <param name="pluginName">Name of the plugin.</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>Plugin specific cache directory path - required to store plugins specific data.</returns>
        public static string GetCachePath(string pluginName, bool relative = false)
        {
            return Path.Combine(GetCachePath(relative), pluginName);
        }

        #region GetCallingAssemblyPath
        /// <summary>
        /// Path to the calling assembly, i.e. the assembly that calls
        /// the very implementation of this method.
        /// </summary>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns></returns>
        public static string GetCallingAssemblyPath(bool relative = false)
        {
            string assemblyPath;
            if (relative)
            {
                // The calling assembly is taken here too, and the base path gets a trailing
                // separator so its last folder is part of the base. The result is a URI-style
                // relative path that uses '/' separators and percent-escaping.
                assemblyPath = Path.GetDirectoryName(GetAssemblyPath(Assembly.GetCallingAssembly())) is { } callingPath
                    ? MakeRelative(callingPath, GetBasePath() + Path.DirectorySeparatorChar)
                    : string.Empty;
            }
            else
            {
                // GetCallingAssembly must be called here, directly in this method. If it were
                // moved into a helper, the result would be the helper's own assembly.
                assemblyPath = Path.GetDirectoryName(GetAssemblyPath(Assembly.GetCallingAssembly()));

                if (assemblyPath is null)
                {
                    return string.Empty;
                }
            }

            return assemblyPath;
        }
        #endregion GetCallingAssemblyPath

        /// <summary>
        /// Returns a path this plugin can write to.
        /// </summary>
        /// <param name="pluginName">Calling plugins name that needs a pathh</param>
        /// <param name="subDirectory">Subdirectory to create</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>The path that a plugin can write to</returns>
        public static string GetCustomPluginPath(string pluginName, string subDirectory, bool relative = false)
        {
            return Path.Combine(GetPluginPath(pluginName, relative), subDirectory);
        }

        /// <summary>
        /// Returns a dynamicly resolved paths.
        /// </summary>
        /// <param name="pathType">Requested path.</param>
        /// <returns>String containig the resolved path.</returns>
        /// <exception cref="ArgumentException">If requested 
        /// <paramref name="pathType"/> has required additional parameter 
        /// or if the path is not specified</exception>
        public static string GetPath(PathType pathType, bool relative = false)
        {
            string path;
            switch (pathType)
            {
                case PathType.CallingAssembly:
                    // Forwards to the two-parameter overload with an empty extra parameter. This
                    // is only done for types that do not need one.
                    path = GetPath(pathType, "", relative);
                    break;
                case PathType.Content:
                    throw new ArgumentException(AdditionalParameterRequiredMessage + " pathType ");
                case PathType.Executable:
                    path = GetPath(pathType, "", relative);
                    break;
                case PathType.Localisation:
                    // The overload rejects Localisation with NotSupportedException, so this case
                    // always throws.
                    path = GetPath(pathType, "", relative);
                    break;
                case PathType.Log:
                    throw new ArgumentException(AdditionalParameterRequiredMessage + " pathType ");
                case PathType.Logs:
                    path = GetPath(pathType, "", relative);
                    break;
                case PathType.Plugin:
                    throw new ArgumentException(AdditionalParameterRequiredMessage + " pathType ");
                case PathType.Plugins:
                    path = GetPath(pathType, "", relative);
                    break;
                case PathType.Scripts:
                    throw new ArgumentException(AdditionalParameterRequiredMessage + " pathType ");
                case PathType.Cache:
                    throw new ArgumentException(AdditionalParameterRequiredMessage + " pathType ");
                default:
                    throw new ArgumentException(
                        $"{InvalidEnumValueMessage} '{nameof(pathType)}'.");
            }

            return path;
        }

        /// <summary>
        /// Returns a dynamicly resolved paths.
        /// </summary>
        /// <param name="pathType">Requested resolved path</param>
        /// <param name="additionalParameter">Additional parameter for request</param>
        /// <param name="relative">If True, returns the relative path, relative to exe dir.</param>
        /// <returns>Resolved path</returns>
        public static string GetPath(
            PathType pathType, string additionalParameter, bool relative = false)
        {
            string path;
            switch (pathType)
            {
                case PathType.CallingAssembly:
                    path = GetCallingAssemblyPath(relative);
                    break;
                case PathType.Content:
                    path = GetContentPath(additionalParameter, relative);
                    break;
                case PathType.Executable:
                    path = GetBasePath(relative);
                    break;
                case PathType.Localisation:
                    throw new NotSupportedException();
                case PathType.Log:
                    path = GetLogPath(additionalParameter, relative);
                    break;
                case PathType.Logs:
                    path = GetLogsPath(relative);
                    break;
                case PathType.Plugin:
                    path = GetPluginPath(additionalParameter, relative);
                    break;
                case PathType.Plugins:
                    path = GetPluginsPath(relative);
                    break;
                case PathType.Scripts:
                    path = GetScriptsPath(additionalParameter, relative);
                    break;
                case PathType.Cache:
                    path = GetCachePath(additionalParameter, relative);
                    break;
                default:
                    throw new ArgumentException($"{InvalidEnumValueMessage} '{nameof(pathType)}'.");
            }
            return path;
        }

        #region Validations

        /// <summary>
        /// Validates the path according to multiple different parameters.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <returns>ValidationResults describing the validity of the path.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static PathValidationResults ValidatePath(string path)
        {
            // Checks run in stages: syntax first, then existence, then access. Each stage returns
            // early, so later flags are only set when the earlier stages passed.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            PathValidationResults results = PathValidationResults.Ok;

            if (!ValidatePathLength(path))
            {
                results |= PathValidationResults.PathTooLong;
            }
            if (!ValidatePathCharacters(path))
            {
                results |= PathValidationResults.InvalidCharacters;
            }
            if (results != PathValidationResults.Ok)
            {
                return results;
            }
            if (!ValidatePathExistsOnDisk(path))
            {
                results |= PathValidationResults.DoesNotExist;
            }
            if (results != PathValidationResults.Ok)
            {
                return results;
            }
            // Write and read are both checked, so both flags can be set together.
            if (!ValidatePathAccessibleWrite(path))
            {
                results |= PathValidationResults.WriteProtected;
            }
            if (!ValidatePathAccessibleRead(path))
            {
                results |= PathValidationResults.ReadProtected;
            }

            return results;
        }

        /// <summary>
        /// Maps a drive created by subst to its target folder. Returns an empty string for blank
        /// input or when the drive query fails, and returns the path unchanged for drives that are
        /// not substituted.
        /// </summary>
        public static string GetRealPath(string path)
        {
            string realPath = string.Empty;

            StringBuilder sb = new(1024);
            Log.Debug(Properties.Resources.LoggerName, $"Getting real path for {path}.");
            if (string.IsNullOrWhiteSpace(path))
            {
                return realPath;
            }

            string root = Path.GetPathRoot(path) ?? string.Empty;
            // QueryDosDevice needs the drive without a trailing backslash, for example "C:" rather
            // than "C:\".
            if (NativeMethods.QueryDosDevice(root.Replace("\\", "", StringComparison.InvariantCultureIgnoreCase), sb, 1024) > 0)
            {
                if (sb != null && sb.ToString().Contains("\\??\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Remove(0, 4) strips the leading "\??\" from the target, for example
                    // "\??\D:\Work". The path without its root is then appended to that target.
                    realPath = Path.Combine(sb.ToString().Remove(0, 4), path.Replace(root, "", StringComparison.InvariantCultureIgnoreCase));
                }
                else
                {
                    realPath = path;
                }
            }

            Log.Debug(Properties.Resources.LoggerName, $"Real path for {path}, resolved as {realPath}.");
            return realPath;
        }

        /// <summary>
        /// Validates the length of the path.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathLength(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // This limit is the same as MAX_PATH; 259 characters is the longest path accepted.
            return path.Length < NativeMethods.MAX_PATH; // Longer paths are currently not supported by the OS
        }

        /// <summary>
        /// Validates the characters used in path.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathCharacters(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            foreach (char c in path)
            {
                // The file name is checked separately because GetInvalidPathChars does not include
                // characters such as '*', '?' and ':', which are invalid in a file name.
                if (Path.GetInvalidPathChars().Contains(c))
                {
                    return false;
                }
            }

            string? filename = Path.GetFileName(path);
            if (!string.IsNullOrEmpty(filename))
            {
                foreach (char c in filename)
                {
                    if (Path.GetInvalidFileNameChars().Contains(c))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validates if the file/directory exists on disk.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathExistsOnDisk(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return Directory.Exists(path) || File.Exists(path);
        }

        /// <summary>
        /// Validates if the certain directory can be accessed
        /// with a combination of permissions.
        /// </summary>
        /// <param name="path">Directory to check.</param>
        /// <param name="rights">
        /// <see cref="FileSystemRights">Permissions</see> requested.
        /// </param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathAccessible(string path, FileSystemRights rights)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (!ValidatePathExistsOnDisk(path))
            {
                return false;
            }

            try
            {
                // Uses the same rule matching as DirectoryHasPermission, but errors are logged and
                // give false instead of being thrown. Existing files go through DirectoryInfo,
                // which is likely to throw and so give false.
                AuthorizationRuleCollection? accessRules =
                    new DirectoryInfo(path).GetAccessControl()
                    .GetAccessRules(true, true, typeof(SecurityIdentifier));

                WindowsIdentity? identity = WindowsIdentity.GetCurrent();
                foreach (FileSystemAccessRule? rule in accessRules)
                {
                    if (rule is not null && identity.Groups is not null && identity.Groups.Contains(rule.IdentityReference) &&
                        (rights & rule?.FileSystemRights) == rights && rule.AccessControlType == AccessControlType.Allow)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(Properties.Resources.LoggerName, e);
            }

            return false;
        }

        /// <summary>
        /// Validates if the path can be accessed for reading
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathAccessibleRead(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return ValidatePathAccessible(path, FileSystemRights.Read);
        }

        /// <summary>
        /// Validates if the path can be accessed for writing
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True - if valid, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">If path is null.</exception>
        public static bool ValidatePathAccessibleWrite(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return ValidatePathAccessible(path, FileSystemRights.Write);
        }
        #endregion

        #region Path manipulators
        /// <summary>
        /// Creates a relative path from one file or folder to another.
        /// </summary>
        /// <param name = "fullPath">Absolute path.</param>
        /// <param name = "rootPath">Root folder path.</param>
        public static string MakeRelative(string fullPath, string rootPath)
        {
            // Both paths must be absolute, or the Uri constructor throws. rootPath needs a
            // trailing separator, or its last folder is left out of the base. For example, root
            // "C:\a" with "C:\a\b.dll" gives "a/b.dll".
            Uri fileUri = new(fullPath);
            Uri rootUri = new(rootPath);

            return rootUri.MakeRelativeUri(fileUri).ToString();
        }


        /// <summary>
        /// Finds the next available fileName by
        /// checking the original fileName and then attaching
        /// sequential numbers to the end of the fileName
        /// furthermore showing a warning, if demanded
        /// </summary>
        /// <param name="fileName">full path and fileName</param>
        /// <param name="showWarning">`true` if a Warning should be shown</param>
        /// <returns>next available fileName</returns>
        public static string FindNextAvailableFileName(string fileName, bool showWarning)
        {
            string directory = Path.GetDirectoryName(fileName) ?? string.Empty;
            string nameOnly = Path.GetFileNameWithoutExtension(fileName) ?? string.Empty;
            string extensionOnly = Path.GetExtension(fileName) ?? string.Empty;

            int i = 1;
            bool exists = false;
            // The numbers are tried in order. For example, "x.obj" becomes "x_1.obj", then
            // "x_2.obj", and so on. The suffix is always added to the original name, never to an
            // already numbered one.
            while (new FileInfo(fileName).Exists)
            {
                fileName = Path.Combine(directory, $"{nameOnly}_{i}{extensionOnly}");
                exists = true;
                ++i;
            }
            // If the user declines the warning, an empty string is returned, and callers must
            // treat that as a cancel. When the name was free, no warning is shown.
            if (exists && showWarning && !MEXHelper.ShowWarning("File '" + nameOnly + extensionOnly + "' already exists." + Environment.NewLine + "Redirecting output to '" + Path.GetFileName(fileName) + "'", null, false, null))
            {
                return string.Empty;
            }
            return fileName;
        }
        #endregion

        /// <summary>
        /// Returns the temp path for the current user.
        /// </summary>
        /// <returns>The temp path for the current user.</returns>
        public static string GetTempFolder()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Creates a temporary file and returns the full path.
        /// </summary>
        /// <returns>The full path of a temporary file. This file does not exist yet.</returns>
        /// <exception cref="IOException">If the file cannot be created.</exception>
        public static string GenerateTempFileName()
        {
            // This creates an empty file of zero bytes on disk, even though the summary says the
            // file does not exist yet.
            return Path.GetTempFileName();
        }
    }
}
