/*
 * Manages one named group of C# source files through four stages: compiling them into a DLL in a
 * cache directory, loading that DLL into its own load context, creating an instance of a requested
 * type from it, and unloading the context again. AddSource gathers file paths, and CompileIfNeeded
 * compiles them only when a checksum file beside the DLL says the sources changed or the DLL is
 * missing. Load needs a compiled DLL, Instantiate needs a loaded assembly, and Unload drops the
 * context and polls a weak reference with forced collections until the context is gone. Each stage
 * raises its own Started, Succeeded or Failed event plus a combined event tagged with an
 * InfoEventType. GroupInfoGeneric narrows this to a single stored instance of one type.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// The state shared across stages is LoadedAssembly, LoadContext and LoadContextWeakReference.
    /// IsLoaded depends only on LoadedAssembly, so a context can still exist while IsLoaded is
    /// false.
    /// </summary>
    public class GroupInfo : IDisposable
    {
        /// <summary>
        /// Makes Dispose(bool) act once, so a second Dispose does not start another Unload.
        /// </summary>
        bool isDisposed = false;
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Directory { get; private set; }
        public object? UserData { get; set; }
        public string? LogName { get; set; }
        public string? LogPath { get; set; }
        public string? CompileLogFilePath { get; private set; }
        public string? CachePath { get; private set; }
        public string? PluginPath { get; private set; }
        /// <summary>
        /// Both file names are derived from CachePath and Name; for Name "Export" they are
        /// Export.dll and Export.pdb in the cache directory. The checksum file, built with
        /// Path.ChangeExtension, becomes Export.checksum beside them.
        /// </summary>
        public string? DllFileName => System.IO.Path.Combine(CachePath, Name + ".dll");
        public string? PdbFileName => System.IO.Path.Combine(CachePath, Name + ".pdb");
        public Assembly? LoadedAssembly { get; private set; }
        public AssemblyLoadContext? LoadContext { get; private set; }
        public WeakReference? LoadContextWeakReference { get; private set; }
        /// <summary>
        /// Builds a new reference from the loaded assembly's file on every read; it is null while
        /// nothing is loaded.
        /// </summary>
        public MetadataReference? MetadataReference => IsLoaded ? MetadataReference.CreateFromFile(PathProvider.GetAssemblyPath(LoadedAssembly)) : null;
        public bool IsCompiled { get; private set; } = false;
        public bool IsNotCompiled => !IsCompiled;
        public bool IsCached { get; private set; } = false;
        public bool IsNotCached => !IsCached;
        public bool IsLoaded => LoadedAssembly != null;
        public bool IsNotLoaded => LoadedAssembly == null;
        public override string ToString() => Name ?? "";
        /// <summary>
        /// Paths are compared as plain strings, so two different spellings of one file count as two
        /// sources. A ConcurrentBag keeps no order.
        /// </summary>
        private ConcurrentBag<string> _sourceFilePaths = new ConcurrentBag<string>();
        
        /// <summary>
        /// Retrys to wait for unloading the DLL, defaluts to 333.
        /// </summary>
        public int UnloadRetries { get; set; } = 333;

        /// <summary>
        /// Timeout per unload retry (gets delayed on non-realtime thread), defaults to 66ms.
        /// </summary>
        public int UnloadTimeout { get; set; } = 66;

        /// <summary>
        /// Only derives paths and logs; nothing is compiled or loaded here. The plugin path uses
        /// the hyphenated plugin name, while the log and cache paths use it unchanged, and the
        /// compile report becomes "&lt;Name&gt;.compile.rpt" in the log directory.
        /// </summary>
        public GroupInfo(string name, string directory, string pluginName = "DefaultCompiler", string description = "")
        {
            Name = name;
            Description = description;
            this.Directory = directory;
            this.LogPath = PathProvider.GetLogPath(pluginName, false);
            this.LogName = pluginName;
            this.CachePath = PathProvider.GetCachePath(pluginName, false);
            this.PluginPath = PathProvider.GetPluginPath(StringExtensions.Hyphenate(pluginName), false);
            this.CompileLogFilePath = System.IO.Path.Combine(LogPath, Name + ".compile.rpt");
            Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ProcessingScriptNameFromDirectory, Name, Directory));
        }

        /// <summary>
        /// Returns true if specified type (or from an inherited type) exists and is currently loaded
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool Has<T>() where T : class
        {
            // Calling this before a successful Load is reported as an error and answers false
            // rather than throwing.
            if (IsNotLoaded)
            {
                Logging.Log.Error(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.AssemblyNotLoadedYetForType, this.DllFileName, typeof(T).FullName));
                return false;
            }
            Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.CheckingTypes, LoadedAssembly?.FullName));
            // Returns at the first matching type. Types whose BaseType is null, such as
            // interfaces, are skipped before the assignability test, so an interface deriving from
            // T never counts as a match.
            foreach (Type type in (LoadedAssembly?.GetTypes()) ?? Array.Empty<Type>())
            {
                Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.CheckingType, type.FullName));
                if (type.BaseType == null)
                {
                    Logging.Log.Debug(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.TypeNotDerived, type.FullName));
                    continue;
                }
                if (typeof(T).IsAssignableFrom(type))
                {
                    return true;
                }
                else
                {
                    Logging.Log.Debug(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.TypeNotAssignable, typeof(T).FullName, type.FullName));
                }

            }
            return false;
        }

        /// <summary>
        /// Checks if scripts have changed via chache temps dir 'checksum' file
        /// </summary>
        public bool HasChanged => CheckHasChanged();
        /// <summary>
        /// Checks if scripts have changed via chache temps dir 'checksum' file, use dependant class for status logging.
        /// </summary>
        /// <param name="checksum"></param>
        /// <returns></returns>
        public bool CheckHasChanged(MultiFileChecksum? checksum = null)
        {
            // Without a checksum passed in, a temporary one is built from the current sources. It
            // is disposed here, and its result is not stored.
            if (checksum == null)
            {
                // A true result from CheckSum means the stored checksum matches the sources, so it
                // is negated to mean "changed".
                using var temporary = new MultiFileChecksum(_sourceFilePaths, Path.ChangeExtension(DllFileName, ".checksum"));
                return !temporary.CheckSum();
            }
            return !checksum.CheckSum();
        }

        /// <summary>
        /// Compiles the code if it has changed since last compile into the TORLABEX cache path, also sets IsCompiled property, does not compile on failure.
        /// </summary>
        /// <param name="forceCompile"></param>
        /// <returns></returns>
        public async Task CompileIfNeeded(bool forceCompile = false)
        {
            // One checksum object is shared by the change test and Compile, so the object that
            // detected the difference is also the one that writes the new checksum after success.
            using var checksum = new MultiFileChecksum(_sourceFilePaths, Path.ChangeExtension(DllFileName, ".checksum"));

            // The conditions are checked in order, so a forced compile or a missing DLL skips
            // reading the checksum. The bool from Compile is not returned; callers read IsCompiled
            // to learn the outcome.
            if (forceCompile || !System.IO.File.Exists(DllFileName) || CheckHasChanged(checksum))
            {
                Logging.Log.Debug(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.CheckSumDiffers, DllFileName));
                await Compile(checksum);
                return;
            }
            Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.FoundCachedX, DllFileName));
            // The cached path sets IsCached but leaves IsCompiled false, yet it raises the same
            // success events as a fresh compile.
            this.IsCached = true;
            OnCompileSucceeded?.Invoke(this, InfoEventArgs.Empty);
            OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
        }

        public bool AddSource(string sourceFilePath = "source.cs")
        {
            // A duplicate path returns false and is not added again.
            if (_sourceFilePaths.Contains(sourceFilePath))
            {
                return false;
            }
            _sourceFilePaths.Add(sourceFilePath);
            return true;
        }
        /// <summary>
        /// Each stage raises its specific event first and then the combined event, which tells
        /// subscribers the stage through InfoEventType.
        /// </summary>
        public event EventHandler<InfoEventArgs> OnCompileEvent;
        public event EventHandler<InfoEventArgs> OnCompileStarted;
        public event EventHandler<InfoEventArgs> OnCompileSucceeded;
        public event EventHandler<InfoEventArgs> OnCompileFailed;
        public async Task<bool> Compile(MultiFileChecksum? checksum = null)
        {
            OnCompileStarted?.Invoke(this, InfoEventArgs.Empty);
            OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));
            // Both flags are cleared before any check, so every failure path leaves the object
            // neither compiled nor cached.
            IsCompiled = false;
            IsCached = false;

            // Any missing file stops the compile before the compiler runs. An empty source list
            // passes this check.
            if (_sourceFilePaths.Any(x => !File.Exists(x)))
            {
                Logging.Log.Warn(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.OneOrMoreFilesDoNotExist));
                OnCompileFailed?.Invoke(this, InfoEventArgs.Empty);
                OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
                return false;
            }
            Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.CompilingScriptsToX, this.DllFileName));

            try
            {
                // Compiles every gathered file into one DLL and PDB in Debug mode. The file order
                // comes from the bag, so it is not fixed.
                if (await CSharpScriptCompilerHelper.CompileMulti(_sourceFilePaths.ToArray(), LogName, CompileLogFilePath,
                    DllFileName, PdbFileName, Microsoft.CodeAnalysis.OptimizationLevel.Debug, null))
                {
                    IsCompiled = true;
                    // The checksum is written only after success, so a failed compile is detected
                    // as changed again on the next CompileIfNeeded. When Compile is called without
                    // a checksum, nothing is written.
                    checksum?.WriteChecksum();
                    OnCompileSucceeded?.Invoke(this, InfoEventArgs.Empty);
                    OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Compiler exceptions are logged and fall through to the same failure path as a
                // false result.
                Logging.Log.Error(LogName, ex.Message);
            }

            Logging.Log.Error(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UnableToCompileToX, this.DllFileName));

            OnCompileFailed?.Invoke(this, InfoEventArgs.Empty);
            OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));

            return false;
        }

        public event EventHandler<InfoEventArgs> OnLoadEvent;
        public event EventHandler<InfoEventArgs> OnLoadStarted;
        public event EventHandler<InfoEventArgs>? OnLoadSucceeded;
        public event EventHandler<InfoEventArgs> OnLoadFailed;

        /// <summary>
        /// Loads the compiled assembly via the cache path.
        /// </summary>
        /// <param name="forceReload"></param>
        /// <returns></returns>
        public async Task<bool> Load(bool forceReload = false)
        {
            // The context is created once and reused. After a successful unload it is null again,
            // so the next Load, or the reload below, builds a fresh one.
            if (this.LoadContext == null)
            {
                this.LoadContext = new AssemblyLoadContext(this.CachePath, this.PluginPath, this.DllFileName, this.LogName, true);
            }
            // Guards the LoadFromAssemblyPath call below against a missing context.
            if (LoadContext == null)
            {
                Logging.Log.Error(LogName, Resources.LoadContextNull);
                return false;
            }
            // Refreshed on every Load, so WaitForUnload watches the context currently in use.
            this.LoadContextWeakReference = new WeakReference(this.LoadContext);

            OnLoadStarted?.Invoke(this, InfoEventArgs.Empty);
            OnLoadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));
            // Starts as true so that a plain load, or a forced load with nothing yet loaded,
            // passes the check at the next branch.
            var unloaded = true;
            if (forceReload && IsLoaded)
            {
                unloaded = await Unload();
                // A successful unload drops the context, so the reload loads into a fresh one.
                this.LoadContext ??= new AssemblyLoadContext(this.CachePath, this.PluginPath, this.DllFileName, this.LogName, true);
                this.LoadContextWeakReference = new WeakReference(this.LoadContext);
            }

            // An assembly that is already loaded without a forced reload is left as it is and
            // still reported as a success.
            if (IsNotLoaded | forceReload)
            {
                if (!unloaded)
                {
                    Logging.Log.Warn(LogName, Resources.ReloadNotPossible);
                    return false;
                }
                // Loads the cached DLL by path into this group's own context.
                LoadedAssembly = LoadContext.LoadFromAssemblyPath(DllFileName);
                if (LoadedAssembly == null)
                {
                    Logging.Log.Error(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UnableToLoadScriptFromDll, DllFileName));
                    OnLoadFailed?.Invoke(this, InfoEventArgs.Empty);
                    OnLoadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
                    return false;
                }
            }
            else
            {
                Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.AssemblyAlreadyLoaded, DllFileName));
            }

            // Both success events carry the assembly; the specific event is tagged Unknown, while
            // the combined event is tagged Succeeded.
            OnLoadSucceeded?.Invoke(this, new InfoEventArgs(LoadedAssembly, InfoEventType.Unknown));
            OnLoadEvent?.Invoke(this, new InfoEventArgs(LoadedAssembly, InfoEventType.Succeeded));
            return true;
        }

        public event EventHandler<InfoEventArgs>? OnUnloadEvent;
        public event EventHandler<InfoEventArgs>? OnUnloadStarted;
        public event EventHandler<InfoEventArgs>? OnUnloadSucceeded;
        public event EventHandler<InfoEventArgs>? OnUnloadFailed;
        /// <summary>
        /// Runs only after an unload has timed out. It goes through every static reference-type
        /// field of every type in the context's assemblies and reads each value through a
        /// short-lived weak GC handle that is freed right away.
        /// </summary>
        private void PrintAliveReferences()
        {
            if (this.LoadContext == null)
            {
                return;
            }
            foreach (var assm in this.LoadContext.Assemblies)
            {
                foreach (var type in assm.GetTypes())
                {
                    foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                    {
                        if (field.FieldType.IsValueType || field.FieldType == typeof(string))
                        {
                            continue;
                        }
                        if (field.IsStatic)
                        {
                            var value = field.GetValue(null);
                            var gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(value, System.Runtime.InteropServices.GCHandleType.Weak);
                            if (gcHandle.Target != null)
                            {
                            }
                            gcHandle.Free();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unloads the loaded assembly
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Unload()
        {
            // With no context, returns false at once and raises no events.
            if (LoadContext == null)
            {
                return false;
            }
            OnUnloadStarted?.Invoke(this, InfoEventArgs.Empty);
            OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));
            // Requests the unload first; WaitForUnload then confirms that the context has really
            // been collected.
            LoadContext.Unload();
            bool unLoaded = await WaitForUnload(this.UnloadRetries, this.UnloadTimeout);
            if (unLoaded)
            {
                // By now WaitForUnload has already cleared LoadContext and LoadedAssembly, so
                // IsLoaded is false and the next Load builds a new context.
                LoadContextWeakReference = null;
                OnUnloadSucceeded?.Invoke(this, InfoEventArgs.Empty);
                OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
            }
            else
            {
                OnUnloadFailed?.Invoke(this, InfoEventArgs.Empty);
                OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
            }
            return unLoaded;
        }

        /// <summary>
        /// Three early cases return true without polling: no context, no weak reference, or a
        /// reference that is already dead.
        /// </summary>
        private async Task<bool> WaitForUnload(int retries, int timeout)
        {
            if (LoadContext == null)
            {
                Logging.Log.Error(LogName, Resources.LoadContextNull);
                return true;
            }
            if (LoadContextWeakReference == null)
            {
                Logging.Log.Error(LogName, Resources.LoadContextWeakRefNull);
                return true;
            }
            if (LoadContextWeakReference.IsAlive == false)
            {
                Logging.Log.Warn(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UnloadFailedinX, retries));
                return true;
            }
            // The strong references must be dropped before polling; while these fields still held
            // the context, the weak reference could never die.
            this.LoadedAssembly = null;
            this.LoadContext = null;
            // Each pass forces a full blocking collection, waits for finalizers, then sleeps
            // timeout milliseconds. With the defaults of 333 retries and 66 ms, the sleeps alone
            // add up to at most 21,978 ms, about 22 seconds. The result is the number of passes
            // used.
            int times = await Task.Run(async () =>
            {
                int i = 0;
                while (LoadContextWeakReference.IsAlive && i < retries)
                {
                    System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                    System.GC.WaitForPendingFinalizers();
                    await Task.Delay(timeout);
                    await Task.Yield();
                    i++;
                }
                return i;
            });
            // On timeout the context is taken back from the weak reference so the object still
            // holds it, but LoadedAssembly stays null, so IsLoaded reports false.
            if (LoadContextWeakReference.IsAlive)
            {
                LoadContext = LoadContextWeakReference?.Target as AssemblyLoadContext;
                PrintAliveReferences();
                Logging.Log.Warn(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UnloadFailedinX, retries));
                return false;
            }
            // Reports how many of the allowed passes the collection took.
            Logging.Log.Debug(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UnloadCompletedXofY, times, retries));
            return true;
        }

        public event EventHandler<InfoEventArgs>? OnInstantiateEvent;
        public event EventHandler<InfoEventArgs>? OnInstantiateStarted;
        public event EventHandler<InfoEventArgs>? OnInstantiateSucceeded;
        public event EventHandler<InfoEventArgs>? OnInstantiateFailed;

        /// <summary>
        /// Works only after a successful Load. The search for the class is left to LoadHelper, and
        /// both a null result and an exception end in the failure events and a null return; the
        /// exception is logged, not rethrown.
        /// </summary>
        public async Task<T?> Instantiate<T>(bool forceReload = false) where T : class
        {
            OnInstantiateStarted?.Invoke(this, InfoEventArgs.Empty);
            OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));

            if (IsNotLoaded)
            {
                Logging.Log.Error(LogName, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.AssemblyNotLoaded, DllFileName));
                OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
                OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
                return null;
            }
            Logging.Log.Debug(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.LookingForScriptsIn, PathProvider.GetAssemblyPath(LoadedAssembly)));
            try
            {
                T? script = await LoadHelper.InstantiateClassFromAssembly<T>(LoadedAssembly, null, LogName);
                if (script == null)
                {
                    Logging.Log.Warn(LogName, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.NoScriptsFoundInX, PathProvider.GetAssemblyPath(LoadedAssembly)));
                    OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
                    OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
                    return null;
                }
                // Both success events carry the created instance.
                OnInstantiateSucceeded?.Invoke(this, new InfoEventArgs(script, InfoEventType.Unknown));
                OnInstantiateEvent?.Invoke(this, new InfoEventArgs(script, InfoEventType.Succeeded));
                return script;
            }
            catch (Exception ex)
            {
                Logging.Log.Error(LogName, ex);
                OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
                OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
                return null;
            }
        }

        /// <summary>
        /// Replaces every event declared here with an empty handler instead of null, so the
        /// ?.Invoke calls still run but no longer reach any earlier subscriber.
        /// </summary>
        public void UnsubscribeAllEvents()
        {
            OnCompileEvent = (a, e) => { };
            OnCompileStarted = (a, e) => { };
            OnCompileFailed = (a, e) => { };
            OnCompileSucceeded = (a, e) => { };
            OnLoadEvent = (a, e) => { };
            OnLoadStarted = (a, e) => { };
            OnLoadFailed = (a, e) => { };
            OnLoadSucceeded = (a, e) => { };
            OnInstantiateEvent = (a, e) => { };
            OnInstantiateStarted = (a, e) => { };
            OnInstantiateFailed = (a, e) => { };
            OnInstantiateSucceeded = (a, e) => { };
            OnUnloadEvent = (a, e) => { };
            OnUnloadStarted = (a, e) => { };
            OnUnloadFailed = (a, e) => { };
            OnUnloadSucceeded = (a, e) => { };

        }
        /// <summary>
        /// Follows the standard dispose pattern: cleanup goes in Dispose(bool), and the finalizer
        /// is suppressed once disposal has run.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The task from Unload is discarded, not awaited, so Dispose returns while the
                    // polling may still be running, and its result reaches only the unload event
                    // subscribers.
                    _ = Unload();
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called; with disposing false it just marks the object
        /// disposed and does not unload.
        /// </summary>
        ~GroupInfo()
        {
            Dispose(false);
        }
    }
    /// <summary>
    /// Holds at most one created instance of T. It passes no description to the base constructor.
    /// </summary>
    public class GroupInfoGeneric<T> : GroupInfo where T : class
    {
        public T? Instance { get; set; }
        public GroupInfoGeneric(string name, string directory, string pluginName = "DefaultCompiler")
            : base(name, directory, pluginName) { }

        /// <summary>
        /// Does the same thing as Instantiate<T>(), but for generic object internally, and if instance was already created once this will throw InvalidOperationException. 
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task<T?> Instantiate()
        {
            // Each object can create only one instance. A failed attempt leaves Instance null, so
            // a retry is still allowed.
            if (Instance != null)
            {
                throw new InvalidOperationException("Instance was already created, destroy this type and create a new one.");
            }
            // Calls the base version without a forced reload, so Load must have succeeded before
            // this call.
            Instance = await base.Instantiate<T>();
            return Instance;
        }
        /// <summary>
        /// Not implemented in this class, you should use the other type.
        /// </summary>
        /// <typeparam name="TT"></typeparam>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
#pragma warning disable CS1998
        public new async Task<TT?> Instantiate<TT>(bool forceReload = false) where TT : class
        {
            // This method uses new, so it only hides the base method: called through a
            // GroupInfoGeneric reference it throws, but called through a GroupInfo reference it
            // runs the base version. Because the method is async, the exception comes out of the
            // returned task when it is awaited.
            await Task.Yield();
            throw new NotImplementedException("Method unavailable in the Generic variant of this type.");
        }
#pragma warning restore CS1998
#pragma warning disable CS1998
        /// <summary>
        /// Hides the synchronous base Has&lt;T&gt; with a Task-returning method, so through this
        /// type the check always fails with NotImplementedException when awaited. A GroupInfo-typed
        /// reference still reaches the working base version.
        /// </summary>
        public new async Task<TT?> Has<TT>() where TT : class
        {
            await Task.Yield();
            throw new NotImplementedException("Method unavailable in the Generic variant of this type.");
        }
#pragma warning restore CS1998
    }
}
