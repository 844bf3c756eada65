using Microsoft.CodeAnalysis;

using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Json;
using static Tools.ModelExchanger.Plugins.Common.IO.PathProvider;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
	public class Info
		: IDisposable
	{
		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string scriptConfigNodeName = "ScriptInfo";

		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string typesConfigNodeName = "types";

		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string descriptionConfigNodeName = "description";

		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string nameConfigName = "name";

		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string codePrefixConfigName = "prefix";

		/// <summary>
		/// Name of the node in the JSON script configuration file.
		/// </summary>
		private const string categoryConfigName = "category";

		private bool isDisposed;

		/// <summary>
		/// Script name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Script description.
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Script category.
		/// </summary>
		public string Category { get; private set; }

		/// <summary>
		/// Plugin name.
		/// </summary>
		public string PluginName { get; }

		/// <summary>
		/// Path to the script.
		/// </summary>
		public string Directory { get; private set; }

		/// <summary>
		/// User data associated with the script.
		/// </summary>
		public object? UserData { get; set; } = null;

		/// <summary>
		/// Json file contents.
		/// </summary>
		public JsonDocument? JsonDoc { get; set; } = null;

		/// <summary>
		/// Logging name.
		/// </summary>
		public string LogName { get; set; }

		/// <summary>
		/// Logging path.
		/// </summary>
		public string LogPath { get; set; }

		/// <summary>
		/// Compile log file name.
		/// </summary>
		public string CompileLogFilePath { get; private set; }

		/// <summary>
		/// Script cache path.
		/// </summary>
		public string CachePath { get; set; }

		/// <summary>
		/// Plugin path.
		/// </summary>
		public string PluginPath { get; set; }

		/// <summary>
		/// Json file name.
		/// </summary>
		public string JsonFileName
		{
			get
			{
				return System.IO.Path.Combine(Directory, $"{Name}.json");
			}
		}

		public String Prefix { get; private set; } = Tools.ModelExchanger.Plugins.Common.Properties.Resources.FailedToRetrieveScriptCodePrefix;

		/// <summary>
		/// C# file name.
		/// </summary>
		public string CsFileName
		{
			get
			{
				return System.IO.Path.Combine(Directory, $"{Name}.cs");
			}
		}

		/// <summary>
		/// Dll file name.
		/// </summary>
		public string DllFileName
		{
			get
			{
				return System.IO.Path.Combine(CachePath, $"{Name}.dll");
			}
		}

		/// <summary>
		/// Pdb file name.
		/// </summary>
		public string PdbFileName
		{
			get
			{
				return System.IO.Path.Combine(CachePath, $"{Name}.pdb");
			}
		}

		/// <summary>
		/// Underlying assembly.
		/// </summary>
		public Assembly? LoadedAssembly { get; private set; }

		/// <summary>
		/// Load context.
		/// </summary>
		public AssemblyLoadContext? LoadContext { get; private set; } = null;

		/// <summary>
		/// WeakReference to the <see cref="AssemblyLoadContext"/> used for better memory management.
		/// </summary>
		public WeakReference? LoadContextWeakReference { get; private set; }
		public int UnloadRetries { get; set; } = 333;
		public int UnloadTimeout { get; set; } = 66;

		/// <summary>
		/// Metadata references.
		/// </summary>
		public ConcurrentBag<MetadataReference>? MetadataReferences { get; private set; }

		/// <summary>
		/// JSON has been loaded.
		/// </summary>
		public bool IsJsonLoaded
		{
			get
			{
				return JsonDoc != null;
			}
		}

		/// <summary>
		/// JSON has not been loaded.
		/// </summary>
		public bool IsJsonNotLoaded
		{
			get
			{
				return JsonDoc == null;
			}
		}

		/// <summary>
		/// Script implementing the <see cref="IModelExchangerPlugin"/> has been compiled.
		/// </summary>
		public bool IsCompiled { get; private set; }

		/// <summary>
		/// Script implementing the <see cref="IModelExchangerPlugin"/> has not been compiled.
		/// </summary>
		public bool IsNotCompiled
		{
			get
			{
				return !IsCompiled;
			}
		}

		/// <summary>
		/// Script has been cached.
		/// </summary>
		public bool IsCached { get; private set; }

		/// <summary>
		/// Script has not been cached.
		/// </summary>
		public bool IsNotCached
		{
			get
			{
				return !IsCached;
			}
		}

		/// <summary>
		/// Script has been loaded.
		/// </summary>
		public bool IsLoaded
		{
			get
			{
				return LoadedAssembly != null;
			}
		}

		/// <summary>
		/// Script has not been loaded.
		/// </summary>
		public bool IsNotLoaded
		{
			get
			{
				return LoadedAssembly == null;
			}
		}

		/// <summary>
		/// Asset types that are handled by the script.
		/// </summary>
		public HashSet<string> AssetTypes { get; private set; } = new();

		/// <summary>
		/// Returns the script name that is defined within the cofiguration file.
		/// </summary>
		public string GetJsonScriptName()
		{
			// get ScriptInfo node . name node
			return JsonDoc?
				.RootElement
				.GetProperty(scriptConfigNodeName)
				.GetProperty(nameConfigName)
				.GetString()
				?? string.Empty;
		}

		public Info(string name, string directory, string pluginName = "DefaultCompiler", IEnumerable<MetadataReference>? metadataReferences = null)
		{
			this.Name = name;
			this.Directory = directory;
			this.Description = string.Empty;
			this.Category = string.Empty;
			this.PluginName = pluginName;
			// Logs go into a subfolder named after the script. The log, cache and plugin paths are
			// absolute, and the plugin path uses the hyphenated plugin name.
			this.LogPath = System.IO.Path.Combine(GetLogPath(pluginName: pluginName, relative: false), name);
			this.LogName = pluginName + "\\" + name;
			this.CachePath = GetCachePath(pluginName, relative: false);
			this.PluginPath = GetPluginPath(pluginName.Hyphenate(), relative: false);
			this.MetadataReferences = metadataReferences != null
				? new ConcurrentBag<MetadataReference>(metadataReferences)
				: new ConcurrentBag<MetadataReference>();
			this.CompileLogFilePath = System.IO.Path.Combine(LogPath, $"{Name}.compile.rpt");
		}

		public override string ToString()
		{
			return Name
				+ " "
				+ Description;
		}

		/// <summary>
		/// Parse the associated JSON configuration file.
		/// </summary>
		public async Task ParseJson()
		{
			Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.ParsingJSONConfig, JsonFileName));
			// if there is an old document, dipose it
			this.JsonDoc?.Dispose();
			this.JsonDoc = null;

			if (!File.Exists(JsonFileName))
			{
				Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.FileXDoesNotExist, JsonFileName));
				this.JsonDoc = null;
				return;
			}

			try
			{
				using FileStream fileStream = new(path: JsonFileName, mode: FileMode.Open, access: FileAccess.Read, share: FileShare.ReadWrite, bufferSize: 8192, useAsync: true);
				this.JsonDoc = await JsonDocument.ParseAsync(fileStream);
				fileStream.Close();
				Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.FileXParsed, JsonFileName));

				var scriptInfoNode = this.JsonDoc.RootElement.SafeReadJsonProperty(scriptConfigNodeName, jsonFileName: JsonFileName);
				// get description
				if (scriptInfoNode is not null)
				{
					this.Description = scriptInfoNode.Value.SafeReadJsonProperty(descriptionConfigNodeName, this.JsonFileName)?.GetString() ?? string.Empty;
					// A missing prefix becomes an empty string and replaces the resource default.
					// The category defaults to "Diagnostic".
					this.Prefix = scriptInfoNode.Value.SafeReadJsonProperty(codePrefixConfigName, this.JsonFileName)?.GetString() ?? string.Empty;
					this.Category = scriptInfoNode.Value.SafeReadJsonProperty(categoryConfigName, this.JsonFileName)?.GetString() ?? "Diagnostic";

					// enumerate sections
					var typesElement = scriptInfoNode.Value.SafeReadJsonProperty(typesConfigNodeName, jsonFileName: JsonFileName, isMandatory: false);
					// The asset types are cleared only when the ScriptInfo node exists. Only the
					// property names of the "types" object are kept; their values are ignored.
					this.AssetTypes.Clear();
					if (typesElement is not null)
					{
						foreach (var name in typesElement.Value.EnumerateObject().Select(static entry => entry.Name))
						{
							Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.FoundConfigEntryOfType, name, Name));
							this.AssetTypes.Add(name);
						}
					}
				}
			}
			catch (JsonException)
			{
				Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.ErrorDuringParsingJSON, JsonFileName));
				this.JsonDoc = null;
			}
			catch (IOException)
			{
				Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.IOErrorDuringReadingFile, JsonFileName));
				this.JsonDoc = null;
			}
		}

		/// <summary>
		/// Checks for a class that's contained within the compiled script implements the given type.
		/// </summary>
		/// <typeparam name="T">Type to check against.</typeparam>
		public bool Has<T>()
			where T : class
		{
			if (IsNotLoaded)
			{
				Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.AssemblyNotLoadedYetForType, this.DllFileName, typeof(T).FullName));
				return false;
			}

			Log.Debug(LogName, String.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.CheckingTypes, this.LoadedAssembly.FullName));
			foreach (Type type in this.LoadedAssembly.GetTypes())
			{
				Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.CheckingType, type.FullName));
				// Types with no base type, such as interfaces, are skipped.
				if (type.BaseType is null)
				{
					Log.Debug(LogName, String.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.TypeNotDerived, type.FullName));
					continue;
				}

				if (typeof(T).IsAssignableFrom(type))
				{
					return true;
				}
				else
				{
					Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.TypeNotAssignable, typeof(T).FullName, type.FullName));
				}
			}

			return false;
		}

		/// <summary>
		/// Adds the specifies metadata reference(s) and overrides existing ones.
		/// </summary>
		/// <param name="references">Metadata references to be added.</param>
		public void AddAdditionalMetadataReferences(IEnumerable<MetadataReference> references)
		{
			if (this.MetadataReferences is not null)
			{
				// AddRange is applied to the bag and its result replaces the field. An unload
				// keeps the references.
				this.MetadataReferences = this.MetadataReferences.AddRange(references);
			}
		}

		/// <summary>
		/// Clears additional metadata references.
		/// </summary>
		public void ClearAdditionalMetadataReferences()
		{
			MetadataReferences?.Clear();
		}
		/// <summary>
		/// Checks if the script needs a recompile.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				return CheckHasChanged();
			}
		}

		/// <summary>
		/// Checks if the script needs a recompile.
		/// </summary>
		public bool CheckHasChanged(FileChecksum? checksum = null)
		{
			// A new checksum object is created when none is given. It compares the source file
			// against a ".checksum" file stored beside the cached dll. This method disposes a
			// checksum object it creates.
			if (checksum is null)
			{
				using var created = new FileChecksum(sourceFileName: this.CsFileName, checksumFileName: System.IO.Path.ChangeExtension(this.DllFileName, ".checksum"));
				return !created.CheckSum();
			}
			return !checksum.CheckSum();
		}

		/// <summary>
		/// Compiles when forced, when the cached dll is missing, or when the source checksum
		/// differs; otherwise the cached dll is reused and reported as a successful compile. The
		/// checksum object is disposed in all cases, including when compiling throws.
		/// </summary>
		public async Task CompileIfNeeded(bool forceCompile = false)
		{
			var checksum = new FileChecksum(sourceFileName: this.CsFileName, checksumFileName: System.IO.Path.ChangeExtension(this.DllFileName, ".checksum"));
			try
			{
				// The file-existence check comes before the checksum test, so a deleted dll is
				// rebuilt even when the checksum file still matches.
				if (forceCompile || !File.Exists(DllFileName) || CheckHasChanged(checksum))
				{
					Log.Debug(LogName, String.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.CheckSumDiffers, DllFileName));
					await Compile(checksum);
					return;
				}

				Log.Debug(LogName, String.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.FoundCachedXforY, DllFileName, CsFileName));
				this.IsCached = true;
				this.OnCompileSucceeded?.Invoke(this, InfoEventArgs.Empty);
				this.OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
			}
			finally
			{
				checksum?.Dispose();
			}
		}

		public event EventHandler<InfoEventArgs>? OnCompileEvent;
		public event EventHandler<InfoEventArgs>? OnCompileStarted;
		public event EventHandler<InfoEventArgs>? OnCompileSucceeded;
		public event EventHandler<InfoEventArgs>? OnCompileFailed;

		public async Task<bool> Compile(FileChecksum? checksum = null)
		{
			this.OnCompileStarted?.Invoke(this, InfoEventArgs.Empty);
			this.OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));
			// Both flags are cleared first, so a failed compile never leaves a stale success
			// state.
			this.IsCompiled = false;
			this.IsCached = false;

			if (!File.Exists(CsFileName))
			{
				Log.Warn(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.FileXDoesNotExist, this.CsFileName));
				this.OnCompileFailed?.Invoke(this, InfoEventArgs.Empty);
				this.OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
				return false;
			}

			Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.CompilingScriptFromXToX, this.CsFileName, this.DllFileName));
			try
			{
				bool success = await CSharpScriptCompilerHelper.Compile(sourceFilePath: this.CsFileName,
					LogName,
					logFileName: this.CompileLogFilePath,
					assemblyFileName: this.DllFileName,
					pdbFileName: this.PdbFileName,
					this.MetadataReferences,
					OptimizationLevel.Debug);
				if (success)
				{
					IsCompiled = true;
					// The checksum is written only after a successful compile, so a failed build
					// is retried on the next call.
					checksum?.WriteChecksum();
					this.OnCompileSucceeded?.Invoke(this, InfoEventArgs.Empty);
					this.OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Error(LogName, e.Message);
			}

			// A false result and a thrown exception both end here and raise the same failed
			// events.
			Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.UnableToCompileXtoY, this.CsFileName, this.DllFileName));
			this.OnCompileFailed?.Invoke(this, InfoEventArgs.Empty);
			this.OnCompileEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
			return false;
		}

		public event EventHandler<InfoEventArgs>? OnLoadEvent;
		public event EventHandler<InfoEventArgs>? OnLoadStarted;
		public event EventHandler<InfoEventArgs>? OnLoadSucceeded;
		public event EventHandler<InfoEventArgs>? OnLoadFailed;

		/// <summary>
		/// Loads the script dll into the <see cref="AssemblyLoadContext"/>.
		/// </summary>
		/// <param name="forceReload">Unload and reload if the script is already loaded.</param>
		public async Task<bool> Load(bool forceReload = false)
		{
			// The context is created only once and reused across reloads until an unload succeeds.
			// A forced reload whose unload succeeds builds a fresh one.
			// The weak reference is refreshed on every call so that an unload always watches the
			// current context.
			this.LoadContext ??= new AssemblyLoadContext(cachePath: CachePath, pluginPath: PluginPath, dllName: DllFileName, logName: LogName, true);
			if (LoadContext is null)
			{
				Log.Error(LogName, Tools.ModelExchanger.Plugins.Common.Properties.Resources.LoadContextNull);
				return false;
			}

			this.LoadContextWeakReference = new WeakReference(this.LoadContext);
			this.OnLoadStarted?.Invoke(this, InfoEventArgs.Empty);
			this.OnLoadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));

			bool success = true;
			// A reload first unloads the current context. If that fails, nothing is loaded and
			// false is returned, and the started event is then left without a matching succeeded
			// or failed event.
			if (forceReload && IsLoaded)
			{
				success = await Unload();
				// A successful unload drops the context, so the reload loads into a fresh one.
				this.LoadContext ??= new AssemblyLoadContext(cachePath: CachePath, pluginPath: PluginPath, dllName: DllFileName, logName: LogName, true);
				this.LoadContextWeakReference = new WeakReference(this.LoadContext);
			}

			// Without forceReload, an assembly that is already loaded is kept and reported as a
			// success.
			if (IsNotLoaded || forceReload)
			{
				if (!success)
				{
					Log.Debug(LogName, Tools.ModelExchanger.Plugins.Common.Properties.Resources.ReloadNotPossible);
					return false;
				}

				LoadedAssembly = LoadContext.LoadFromPath(DllFileName);
				if (LoadedAssembly is null)
				{
					Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.UnableToLoadScriptFromDll, DllFileName));
					this.OnLoadFailed?.Invoke(this, InfoEventArgs.Empty);
					this.OnLoadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
					return false;
				}
			}
			else
			{
				Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.AssemblyAlreadyLoaded, DllFileName));
			}

			this.OnLoadSucceeded?.Invoke(this, new InfoEventArgs(this.LoadedAssembly));
			this.OnLoadEvent?.Invoke(this, new InfoEventArgs(this.LoadedAssembly, InfoEventType.Succeeded));

			return true;
		}

		public event EventHandler<InfoEventArgs>? OnUnloadEvent;
		public event EventHandler<InfoEventArgs>? OnUnloadStarted;
		public event EventHandler<InfoEventArgs>? OnUnloadSucceeded;
		public event EventHandler<InfoEventArgs>? OnUnloadFailed;

		private void PrintAliveReferences()
		{
			if (LoadContext is null)
			{
				return;
			}

			foreach (var assembly in LoadContext.Assemblies)
			{
				foreach (var type in LoadContext.GetTypes(assembly))
				{
					foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance
						| System.Reflection.BindingFlags.Static
						| System.Reflection.BindingFlags.Public
						| System.Reflection.BindingFlags.NonPublic))
					{
						if (!(field.FieldType.IsValueType || field.FieldType == typeof(string))
							&& field.IsStatic)
						{
							var value = field.GetValue(null);
							var weakValue = System.Runtime.InteropServices.GCHandle.Alloc(value, System.Runtime.InteropServices.GCHandleType.Weak);
							if (weakValue.Target is not null)
							{
							}
							weakValue.Free();
						}
					}
				}
			}
		}

		/// <summary>
		/// Tries to unload the current <see cref="LoadContext"/>.
		/// </summary>
		public async Task<bool> Unload()
		{
			// Returns false without raising any event when nothing has been loaded yet.
			if (this.LoadContext is null)
			{
				return false;
			}

			this.OnUnloadStarted?.Invoke(this, InfoEventArgs.Empty);
			this.OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));

			// Free memory
			this.LoadedAssembly = null;

			// Unload
			this.LoadContext.Unload();
			bool success = await WaitForUnload(this.UnloadRetries, this.UnloadTimeout);
			if (success)
			{
				this.LoadContextWeakReference = null;
				this.OnUnloadSucceeded?.Invoke(this, InfoEventArgs.Empty);
				this.OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Succeeded));
			}
			else
			{
				this.OnUnloadFailed?.Invoke(this, InfoEventArgs.Empty);
				this.OnUnloadEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
			}

			return success;
		}

		private async Task<bool> WaitForUnload(int retries, int timeout)
		{
			if (this.LoadContext is null)
			{
				Log.Error(LogName, Tools.ModelExchanger.Plugins.Common.Properties.Resources.LoadContextNull);
				return true;
			}

			// Both null cases return true, so a missing context or weak reference counts as
			// nothing left to unload.
			if (this.LoadContextWeakReference is null)
			{
				Log.Error(LogName, Tools.ModelExchanger.Plugins.Common.Properties.Resources.LoadContextWeakRefNull);
				return true;
			}

			// A weak reference that is already dead means the context was collected before waiting
			// began, so this counts as success.
			if (!this.LoadContextWeakReference.IsAlive)
			{
				Log.Warn(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.UnloadFailedinX, retries));
				return true;
			}

			// Free memory
			this.LoadedAssembly = null;
			this.LoadContext = null;

			// The retry loop forces full collections and waits for finalizers until the context is
			// collected or the retries run out; with the defaults, 333 retries at 66 ms each wait
			// about 22 seconds at most. The returned count is the number of passes taken.
			int passes = await Task.Run(async () =>
			{
				int current = 0;
				while (LoadContextWeakReference.IsAlive && current < retries)
				{
					GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
					GC.WaitForPendingFinalizers();
					await Task.Delay(timeout);
					await Task.Yield();
					current++;
				}

				return current;
			});

			// When the context is still reachable after all retries, the strong reference is
			// restored from the weak one so a later unload can be tried again.
			if (this.LoadContextWeakReference.IsAlive)
			{
				this.LoadContext = this.LoadContextWeakReference?.Target as AssemblyLoadContext;
				this.PrintAliveReferences();
				Log.Warn(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.UnloadFailedinX, retries));
				return false;
			}

			Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.UnloadCompletedXofY, passes, retries));

			return true;
		}

		public event EventHandler<InfoEventArgs>? OnInstantiateEvent;
		public event EventHandler<InfoEventArgs>? OnInstantiateStarted;
		public event EventHandler<InfoEventArgs>? OnInstantiateSucceeded;
		public event EventHandler<InfoEventArgs>? OnInstantiateFailed;

		public async Task<T?> Instantiate<T>()
			where T : class
		{
			// This first block only reports a failure when no assembly is loaded; an exception it
			// raises ends the call with null.
			try
			{
				this.OnInstantiateStarted?.Invoke(this, InfoEventArgs.Empty);
				this.OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Started));

				if (IsNotLoaded)
				{
					Log.Error(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.AssemblyNotLoaded, DllFileName));
					this.OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
					this.OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
					return null;
				}
			}
			catch (Exception e)
			{
				Log.Error(LogName, e);
				return null;
			}

			try
			{
				Log.Debug(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.LookingForScriptsIn, GetAssemblyPath(LoadedAssembly)));
				// look for IModelExchangerPlugin interface
				var plugin = await LoadHelper.InstantiateClassFromAssembly<T>(assembly: LoadedAssembly, parameters: null, loggerName: LogName);

				if (plugin is null)
				{
					Log.Warn(LogName, string.Format(CultureInfo.InvariantCulture, Tools.ModelExchanger.Plugins.Common.Properties.Resources.NoScriptsFoundInX, GetAssemblyPath(LoadedAssembly)));
					this.OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
					this.OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
					return null;
				}

				this.OnInstantiateSucceeded?.Invoke(this, new InfoEventArgs(plugin));
				this.OnInstantiateEvent?.Invoke(this, new InfoEventArgs(plugin, InfoEventType.Succeeded));

				return plugin;
			}
			catch (Exception e)
			{
				Log.Error(LogName, e);
				this.OnInstantiateFailed?.Invoke(this, InfoEventArgs.Empty);
				this.OnInstantiateEvent?.Invoke(this, new InfoEventArgs(InfoEventType.Failed));
				return null;
			}
		}

		public void UnsubscribeAllEvents()
		{

			// Each event is replaced with an empty handler rather than set to null, so subscribers
			// are dropped while the events stay non-null.
			this.OnCompileEvent = (sender, e) => { };
			this.OnCompileStarted = (sender, e) => { };
			this.OnCompileFailed = (sender, e) => { };
			this.OnCompileSucceeded = (sender, e) => { };

			this.OnLoadEvent = (sender, e) => { };
			this.OnLoadStarted = (sender, e) => { };
			this.OnLoadFailed = (sender, e) => { };
			this.OnLoadSucceeded = (sender, e) => { };

			this.OnInstantiateEvent = (sender, e) => { };
			this.OnInstantiateStarted = (sender, e) => { };
			this.OnInstantiateFailed = (sender, e) => { };
			this.OnInstantiateSucceeded = (sender, e) => { };

			this.OnUnloadEvent = (sender, e) => { };
			this.OnUnloadStarted = (sender, e) => { };
			this.OnUnloadFailed = (sender, e) => { };
			this.OnUnloadSucceeded = (sender, e) => { };
		}

		#region Disposal handling

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				if (disposing)
				{
					JsonDoc?.Dispose();
					this.JsonDoc = null;
					// Unload is started without being awaited, so disposal returns before the
					// context has been collected.
					Unload();
				}

				isDisposed = true;
			}
		}

		~Info()
		{
			// The finalizer path releases nothing, because the document and load context are
			// managed objects.
			Dispose(disposing: false);
		}

		#endregion Disposal handling
	}
}
