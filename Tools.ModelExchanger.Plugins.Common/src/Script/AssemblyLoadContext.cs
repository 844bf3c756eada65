/*
 * Loads a plugin's assemblies into a context of their own that can be unloaded, and resolves the
 * assemblies they depend on. Load first asks a dependency resolver built on the plugin's main DLL
 * in the cache folder. If that gives no path or the load throws, ResolveFromAssemblyName checks
 * the assemblies already loaded, then searches DLLs under the plugin folder, the cache folder and
 * the executable's base folder, in that order. The Resolving event is wired to that same search.
 * GetTypes briefly attaches a process-wide AssemblyResolve handler that searches in a similar way
 * but loads through Assembly.Load and Assembly.LoadFile.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using AL = System.Runtime.Loader.AssemblyLoadContext;

using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// Passing isCollectible: true lets the context and every assembly loaded into it be unloaded
    /// together.
    /// </summary>
    public class AssemblyLoadContext : System.Runtime.Loader.AssemblyLoadContext
    {
        /// <summary>
        /// Built from the main DLL's path in the cache folder, so dependencies resolve against the
        /// .deps.json next to that copy, not the plugin folder.
        /// </summary>
        private readonly AssemblyDependencyResolver _resolver;
        private string _logName;
        private string _cachePath;
        private string _pluginPath;
        private string _exePath;
        /// <summary>
        /// Chosen once at construction; it decides whether Load and LoadFromPath read files into
        /// memory or load them by path.
        /// </summary>
        private bool _useStream;

        /// <summary>
        /// dllName names the context and, through its file name part only, picks the main DLL
        /// inside cachePath; for example dllName "plugins/Foo.dll" with cachePath "cache" gives a
        /// resolver on "cache/Foo.dll".
        /// </summary>
        public AssemblyLoadContext(string cachePath, string pluginPath, string dllName, string logName, bool useStream = false) : base(dllName, isCollectible: true)
        {
            _cachePath = cachePath;
            _pluginPath = pluginPath;
            // Unlike the plugin and cache folders, this base folder is searched at its top level
            // only.
            _exePath = PathProvider.GetBasePath();
            _logName = logName;

            _useStream = useStream;

            _resolver = new AssemblyDependencyResolver(Path.Combine(cachePath, Path.GetFileName(dllName)));
            // The runtime raises Resolving only after Load returns null and the default context
            // also fails, so the directory search can run a second time for the same name.
            this.Resolving += LoadContext_Resolving;
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            // A null path means the name is not listed in the main DLL's dependency file, which
            // sends control straight to the fallback search.
            var path = _resolver?.ResolveAssemblyToPath(assemblyName);
            if (path != null)
            {
                Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LoadingAssembly, path));
                try
                {
                    if (_useStream)
                    {
                        // LoadFromPath catches and logs its own errors and returns null, and that
                        // null is returned here as it is.
                        return LoadFromPath(path);
                    } 
                    else
                    {
                        return LoadFromAssemblyPath(path);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed so the directory search below still
                    // runs.
                    Log.Error(_logName, ex);
                }
            }

            Assembly? foundAssembly = ResolveFromAssemblyName(assemblyName);
            if (foundAssembly != null)
            {
                return foundAssembly;
            }

            // Returning null hands the request back to the runtime, which tries the default
            // context and then the Resolving event.
            Log.Error(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LoadingAssemblyFailed, assemblyName));
            return null;
        }

        /// <summary>
        /// Public so callers can load a plugin's entry assembly by file path; a null path skips
        /// straight to the failure log.
        /// </summary>
        public Assembly? LoadFromPath(string assemblyPath)
        {
            if (assemblyPath != null)
            {
                Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LoadingAssembly, assemblyPath));
                try
                {
                    if (_useStream)
                    {
                        var assemblyStream = new MemoryStream(File.ReadAllBytes(assemblyPath));

                        // The symbol file is looked for beside the DLL, so "dir/Foo.dll" pairs
                        // with "dir/Foo.pdb"; without one the assembly loads without symbols.
                        var pdbPath = Path.ChangeExtension(assemblyPath, "pdb");
                        if (File.Exists(pdbPath))
                        {
                            var pdbStream = new MemoryStream(File.ReadAllBytes(pdbPath));
                            return LoadFromStream(assemblyStream, pdbStream);
                        } 
                        return LoadFromStream(assemblyStream);
                        
                    }
                    else
                    {
                        return LoadFromAssemblyPath(assemblyPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(_logName, ex);
                }
            }
            // Reached both for a null path and after a caught load exception.
            Log.Error(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LoadingAssemblyFailed, assemblyPath));
            return null;
        }

        /// <summary>
        /// Searches in order: assemblies already in the AppDomain, then the plugin, cache and
        /// executable folders; the first that yields an assembly wins.
        /// </summary>
        public Assembly? ResolveFromAssemblyName(AssemblyName assemblyName)
        {
            Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.ResolvingAssembly, assemblyName));

            Log.Debug(_logName, "Looking for assembly '" + assemblyName.Name + "' in the AppDomain.");
            // Full-name comparison covers version, culture and public key token, so a loaded
            // assembly of another version does not count as a match.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.FullName == assemblyName.FullName)
                {
                    Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.AssemblyAlreadyLoaded, assemblyName));
                    return assembly;
                }
            }

            Assembly? dll = null;
            // Any exception in the plugin-folder search, such as a missing directory or a failed
            // load, is swallowed so the cache search still runs.
            try
            {
                if (dll == null)
                {
                    Log.Debug(_logName, $"Looking for assembly '{assemblyName.Name}' in all directories under '{_pluginPath}'");
                    string? path = null;
                    // Subfolders are included, and the loop does not stop at a match: if several
                    // files share the name, the one enumerated last is loaded.
                    var files = Directory.EnumerateFiles(_pluginPath, "*.dll", SearchOption.AllDirectories);
                    foreach (var f in files)
                    {
                        // The comparison is case-sensitive and accepts the simple name with or
                        // without its extension, so "Foo" matches "Foo.dll".
                        if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                        {
                            path = f;
                        }
                    }
                    if (dll == null && path != null)
                    {
                        dll = LoadFromAssemblyPath(path);
                    }
                }
            }
            catch (Exception)
            {
                // Unable to find assembly
            }

            if (dll == null)
            {
                Log.Debug(_logName, $"Looking for assembly '{assemblyName.Name}' in all directories under '{_cachePath}'");
                string? path = null;
                // This search has no try block, so an exception here, for example from a missing
                // cache folder, reaches the caller.
                var files = Directory.EnumerateFiles(_cachePath, "*.dll", SearchOption.AllDirectories);
                foreach (var f in files)
                {
                    if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                    {
                        path = f;
                    }
                }
                if (dll == null && path != null)
                {
                    dll = LoadFromAssemblyPath(path);
                }
            }
            if (dll == null)
            {
                Log.Debug(_logName, $"Looking for assembly '{assemblyName.Name}' in '{_exePath}'");
                string? path = null;
                // Top level only, so DLLs in subfolders of the base path are never found here.
                var files = Directory.EnumerateFiles(_exePath, "*.dll", SearchOption.TopDirectoryOnly);
                foreach (var f in files)
                {
                    if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                    {
                        path = f;
                    }
                }
                if (dll == null && path != null)
                {
                    dll = LoadFromAssemblyPath(path);
                }
            }
            if (dll == null)
            {
                // Only a log entry; the null still goes back to the caller.
                Log.Error(_logName, "Could not resolve assembly '" + assemblyName.Name + "'");
            }
            return dll;
        }

        /// <summary>
        /// AssemblyResolve is hooked only for the GetTypes call, to resolve references reached
        /// while reflecting; the handler is detached also when GetTypes throws.
        /// </summary>
        public Type[] GetTypes(Assembly assembly)
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            try
            {
                return assembly.GetTypes();
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            }
        }

        /// <summary>
        /// Runs for any failed resolution in the process while GetTypes is in progress, not only
        /// for this context's assemblies, and loads found files with Assembly.LoadFile rather than
        /// into this context.
        /// </summary>
        public Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
        {
            // The AssemblyName constructor parses the display name, so a null name becomes a
            // placeholder that will not match any loaded assembly.
            var assemblyName = new AssemblyName(args.Name ?? "<invalid name>");
            Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.ResolvingAssembly, assemblyName));

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.FullName == assemblyName.FullName)
                {
                    Log.Debug(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.AssemblyAlreadyLoaded, assemblyName));
                    return assembly;
                }
            }

            Assembly? dll = null;
            try
            {
                // Detached around Assembly.Load so a failed load cannot re-enter this handler
                // recursively; on failure it is attached again in the catch.
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                dll = Assembly.Load(assemblyName);
                // Attached again on success as well, so the handler stays registered until
                // GetTypes removes it.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                return dll;
            }
            catch (Exception)
            {
                // Unable to find it on the first try, look in the plugin, cache and exe directories
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                Log.Warn(_logName, string.Format(CultureInfo.InvariantCulture, Properties.Resources.UnableToFindDepFirstTry, assemblyName.FullName));
            }

            try
            {
                if (dll == null)
                {
                    string? path = null;
                    // Same rule as in ResolveFromAssemblyName: recursive, case-sensitive file-name
                    // match, last match wins.
                    var files = Directory.EnumerateFiles(_pluginPath, "*.dll", SearchOption.AllDirectories);
                    foreach (var f in files)
                    {
                        if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                        {
                            path = f;
                        }
                    }
                    if (dll == null && path != null)
                    {
                        dll = Assembly.LoadFile(path);
                    }
                }
            }
            catch (Exception)
            {
                // Unable to find assembly
            }

            if (dll == null)
            {
                string? path = null;
                // Unlike the plugin search, errors here are not caught and leave the handler as an
                // exception.
                var files = Directory.EnumerateFiles(_cachePath, "*.dll", SearchOption.AllDirectories);
                foreach (var f in files)
                {
                    if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                    {
                        path = f;
                    }
                }
                if (dll == null && path != null)
                {
                    dll = Assembly.LoadFile(path);
                }
            }
            if (dll == null)
            {
                string? path = null;
                var files = Directory.EnumerateFiles(_exePath, "*.dll", SearchOption.TopDirectoryOnly);
                foreach (var f in files)
                {
                    if (assemblyName.Name == Path.GetFileNameWithoutExtension(f) || assemblyName.Name == Path.GetFileName(f))
                    {
                        path = f;
                    }
                }

                if (dll == null && path != null)
                {
                    dll = Assembly.LoadFile(path);
                }
            }
            // Null tells the runtime that this handler could not supply the assembly.
            return dll;
        }

        /// <summary>
        /// Attached in the constructor to this instance's own Resolving event, so the context
        /// passed in is this instance and the cast holds.
        /// </summary>
        public Assembly? LoadContext_Resolving(AL context, AssemblyName assemblyName)
        {
            var myContext = (AssemblyLoadContext)context;
            return myContext.ResolveFromAssemblyName(assemblyName);
        }
    }
}
