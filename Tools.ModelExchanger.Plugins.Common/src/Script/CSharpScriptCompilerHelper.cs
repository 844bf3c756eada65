/*
 * Compiles C# source files from disk into a 64-bit class library with Roslyn, and can write the
 * library, a portable PDB that embeds the source text, and a plain-text compilation log to
 * optional paths. Compile handles one file and CompileMulti handles several. Both take references
 * from the given assemblies, or from every non-dynamic assembly loaded in the current AppDomain,
 * through GetDomainAssemblies and GetAssemblyReferences. Output is emitted into memory streams
 * first, and only a successful emit is written out through SaveStreamToFile. Most failures are
 * logged through the named logger and returned as false, but a few, noted below, escape as
 * exceptions.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;
using Log = Tools.Logging.Log;

namespace Tools.ModelExchanger.Plugins.Common.Script;

/// <summary>
///     Class for compiler helper
/// </summary>
public static class CSharpScriptCompilerHelper
{
    /// <summary>
    ///      Gets the domain assemblies.
    /// </summary>
    /// <returns> a list of assemblies </returns>
    private static async Task<IEnumerable<Assembly>> GetDomainAssemblies()
    {
        // Dynamic assemblies are left out because they are built in memory and have no file from
        // which a metadata reference could be read. The Where is lazy, so the filter runs when the
        // caller enumerates the result, not inside the Task.Run.
        return await Task.Run(() => AppDomain.CurrentDomain.GetAssemblies().Where(p => !p.IsDynamic));
    }

    /// <summary>
    ///     Gets the assembly references.
    /// </summary>
    /// <param name="assemblies"></param>
    /// <returns> a list of assembly references</returns>
    private static async Task<List<MetadataReference>> GetAssemblyReferences(IEnumerable<Assembly> assemblies)
    {
        // Assemblies for which PathProvider.GetAssemblyPath gives null or an empty string are
        // skipped, and each remaining one becomes a reference read from that file. The path is
        // looked up twice per assembly, once to filter and once to load, and ToList forces all of
        // this to happen inside the task.
        return await Task.Run(() => assemblies.Where(assembly => !string.IsNullOrEmpty(PathProvider.GetAssemblyPath(assembly)))
            .Select(assembly => (MetadataReference)MetadataReference.CreateFromFile(PathProvider.GetAssemblyPath(assembly))).ToList());
    }

    /// <summary>
    ///     Saves the stream to file.
    /// </summary>
    /// <param name="stream"> the stream </param>
    /// <param name="fileName"> Name of the file </param>
    /// <param name="loggerName"> Name of the logger </param>
    /// <param name="rewind"> true if rewind after wards </param>
    /// <returns>
    ///     Task with bool
    /// </returns>
    private static async Task<bool> SaveStreamToFile(Stream stream, string fileName, string loggerName = "CompilerHelper", bool rewind = true)
    {
        // An empty stream counts as a failure and returns before File.Create, so no zero-byte file
        // is created and no existing file is overwritten.
        if (stream.Length <= 0)
        {
            Log.Error(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.UnableToSaveX, fileName));
            return false;
        }

        // CopyToAsync copies from the current position, so a stream left at its end would
        // otherwise produce an empty copy. Both callers also seek to the start beforehand.
        if (rewind)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }

        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavingStreamTo, fileName, stream.Length));

        try
        {
            var directory = Path.GetDirectoryName(fileName);
            // Path.GetDirectoryName yields an empty string for a bare file name, which means the
            // current directory, so nothing needs creating.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // File.Create truncates an existing file of the same name, so an earlier artifact is
            // replaced rather than appended to.
            using (FileStream fs = File.Create(fileName))
            {
                await stream.CopyToAsync(fs);
                Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavedBytesToStream, stream.Length, fileName));
                return true;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from creating the directory, opening the file or copying are logged and
            // turned into false.
            Log.Error(loggerName, ex, false, string.Format(CultureInfo.InvariantCulture, Resources.CouldNotSaveStream, fileName));
        }

        return false;
    }

    /// <summary>
    ///     Compile the file a file and save it as resulting file name
    /// </summary>
    /// <param name="sourceFilePath">File name and path of original file</param>
    /// <param name="loggerName">Name of the logger</param>
    /// <param name="logFileName">File name and path of log file</param>
    /// <param name="assemblyFileName">File name and path of resulting executable</param>
    /// <param name="pdbFileName">File name and path of debug information</param>
    /// <param name="additionalReferences">
    ///     List of additional Component that should be referenced in generation. Each element in
    ///     this list should be the absolute path to the component to be added.
    /// </param>
    /// <param name="optimization">Optimization level for code generation.</param>
    /// <param name="assemblies">Assemblies which should be added as reference of the compiling scrip.</param>
    /// <exception cref="ArgumentNullException">
    ///     It is null or empty.
    /// </exception>
    /// <exception cref="ArgumentException">
    ///     It is empty.
    /// </exception>
    /// <returns>
    ///     A single Task object that represents Execution of the process.
    /// </returns>
    public static async Task<bool> Compile(string sourceFilePath = "source.cs", string loggerName = "CompilerHelper",
        string logFileName = "", string assemblyFileName = "", string pdbFileName = "",
        IEnumerable<MetadataReference>? additionalReferences = null,
        OptimizationLevel optimization = OptimizationLevel.Debug,
        IEnumerable<Assembly>? assemblies = null)
    {
        //checking for compiling prerequisites
        if (!File.Exists(sourceFilePath))
        {
            // A missing source file is a soft failure: it is logged as a warning and false is
            // returned without throwing.
            Log.Warn(loggerName, String.Format(CultureInfo.InvariantCulture, Resources.SourceFileXDoesNotExist, sourceFilePath));
            return false;
        }

        // This read is outside the later try block, so a read error such as a locked file escapes
        // to the caller.
        var sourceCode = File.ReadAllText(sourceFilePath, Encoding.UTF8);

        // A file holding only whitespace is rejected the same way as a missing one.
        if (sourceCode.IsNullOrWhiteSpace())
        {
            Log.Warn(loggerName, String.Format(CultureInfo.InvariantCulture, Resources.SourceFileXWasEmpty, sourceFilePath));
            return false;
        }

        var sourceFileName = Path.GetFileName(sourceFilePath);

        // Unlike the checks above, a null or empty file name part is treated as a caller error and
        // thrown rather than returned as false.
        if (sourceFileName == null)
        {
            throw new ArgumentNullException(nameof(sourceFilePath));
        }

        if (sourceFileName == string.Empty)
        {
            throw new ArgumentException(Resources.ArgumentCanNotBeEmpty, nameof(sourceFilePath));
        }

        Encoding encoding = Encoding.UTF8;

        Log.Debug(loggerName, "Compiling '" + sourceFileName + "'.");

        // Parsing, reference loading and emitting run on the thread pool. Any exception inside is
        // caught below, logged with the file name and returned as false.
        return await Task.Run(async () =>
        {
            try
            {
                // The path stored with the tree is what diagnostics report as the location and
                // what the PDB records as the document name.
                SyntaxTree syntaxTree = CSharpSyntaxTree.ParseText(sourceCode, path: sourceFilePath, encoding: encoding);

                var syntaxRootNode = syntaxTree.GetRoot() as CSharpSyntaxNode;
                // Without an explicit list, everything already loaded into the current AppDomain
                // is referenced. The available types therefore depend on what the host has loaded
                // before this call.
                assemblies ??= await GetDomainAssemblies();

                // A second tree is built from the parsed root with the same path and encoding, and
                // only this tree is passed to the compilation.
                var newSyntaxTree = CSharpSyntaxTree.Create(syntaxRootNode, path: sourceFilePath, encoding: encoding);
                var newSyntaxTrees = new List<SyntaxTree>
                                         {
                                             newSyntaxTree
                                         };
                // The raw file bytes are read again and embedded in the PDB under the same path as
                // the tree, so a debugger can show the source without the original file.
                var embeddedTexts = new List<EmbeddedText>
                                    {
                                        EmbeddedText.FromBytes(sourceFilePath, File.ReadAllBytes(sourceFilePath), SourceHashAlgorithm.Sha1)
                                    };

                //creating assembly params
                var compileOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                    false,
                    platform: Platform.X64,
                    optimizationLevel: optimization,
                    deterministic: true);

                //create assembly
                CSharpCompilation compilation = CSharpCompilation.Create(sourceFileName, newSyntaxTrees, await GetAssemblyReferences(assemblies),
                    compileOptions);

                // The compilation created just above targets a DLL for X64 with deterministic
                // output and is named after the source file name, extension included.
                // AddReferences returns a new compilation, hence the reassignment. An empty,
                // non-null additionalReferences still enters this branch and only logs the none
                // marker.
                if (additionalReferences != null)
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.AddingFollowingMetadataReferencesToX, assemblyFileName));

                    if (additionalReferences.IsEmpty())
                    {
                        Log.Debug(loggerName, Resources.None);
                    }
                    else
                    {
                        additionalReferences.ToList().ForEach(additionalReference => Log.Debug(loggerName, " > '" + additionalReference.Display + "'."));
                    }

                    compilation = compilation.AddReferences(additionalReferences.ToArray());
                }

                // Both outputs go to memory first, so nothing reaches disk unless the emit
                // succeeds. The using declarations dispose the streams when the lambda returns.
                using var assemblyStream = new MemoryStream();
                using var pdbStream = new MemoryStream();

                Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Emitting, sourceFileName));

                // Only the file name of the PDB path is stored in the assembly's debug directory,
                // so the stored name does not depend on where the files are saved. Roslyn refuses
                // an empty name, so without a pdbFileName it picks its own.
                var emitOptions = new EmitOptions(false, DebugInformationFormat.PortablePdb, pdbFileName.IsNullOrEmpty() ? null : Path.GetFileName(pdbFileName), defaultSourceFileEncoding: Encoding.UTF8);
                // Compile errors do not throw here; they come back as diagnostics with Success set
                // to false.
                EmitResult emitResult = compilation.Emit(peStream: assemblyStream, pdbStream: pdbStream, options: emitOptions, embeddedTexts: embeddedTexts);

                Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Emitted, sourceFileName));

                // Emit leaves both streams positioned at their end, and rewinding prepares them
                // for SaveStreamToFile.
                assemblyStream.Seek(0, SeekOrigin.Begin);
                pdbStream.Seek(0, SeekOrigin.Begin);

                if (emitResult.Success)
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Assembly, sourceFileName) + Resources.CompiledSuccessfully);
                }
                else
                {
                    Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Assembly, sourceFileName) + Resources.FailedToCompile);
                }

                // The log starts with a blank line, then lists the four paths, the referenced
                // assemblies and one line per diagnostic with its id, severity, location and
                // message. It is built whether or not the emit succeeded.
                var compileLog = new StringBuilder(Environment.NewLine);

                compileLog.AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.SourceFile, sourceFilePath))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.AssemblyFile, assemblyFileName))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.PDBFile, pdbFileName))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.LogFile, logFileName));

                compileLog.AppendLine(Resources.ReferencedAssemblies);

                // If assemblies was null, it has already been filled from the AppDomain above. The
                // list printed here is therefore the set handed to GetAssemblyReferences,
                // including any assemblies it skipped for lacking a path.
                if (assemblies == null)
                {
                    compileLog.AppendLine(Resources.None);
                }
                else
                {
                    assemblies.ToList().ForEach(assembly => compileLog.AppendLine($" > '{assembly}'"));
                }

                emitResult.Diagnostics.ToList().ForEach(entry => compileLog.AppendLine(
                    $"{entry.Id} {entry.Severity} {entry.Location} {entry.GetMessage()}"));

                // The log is written only when a non-blank path is given, and missing directories
                // are created first. An IOException only produces a warning. Any other exception,
                // such as a permission error, falls to the outer catch and makes the call return
                // false even after a successful emit.
                if (logFileName.IsNotNullOrWhiteSpace())
                {
                    try
                    {
                        var logDirectory = Path.GetDirectoryName(logFileName);
                        if (!string.IsNullOrEmpty(logDirectory) && !Directory.Exists(logDirectory))
                        {
                            Directory.CreateDirectory(logDirectory);
                        }

                        File.WriteAllText(logFileName, compileLog.ToString());
                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CompilationLogSavedTo, logFileName));
                    }
                    catch (IOException)
                    {
                        Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.UnableToSaveCompilationLog, logFileName));
                    }
                }

                // Artifacts are written only after a successful emit, so a failed compile leaves
                // any existing files at those paths untouched.
                if (emitResult.Success)
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SuccessfullyCompiled, sourceFileName));

                    // With no assembly path, nothing is saved and the result only reports whether
                    // the code compiled.
                    if (assemblyFileName.IsNotNullOrEmpty())
                    {
                        if (await SaveStreamToFile(assemblyStream, assemblyFileName, loggerName))
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavedArtifactTo, assemblyFileName));
                        }
                        else
                        {
                            // Failing to write the library fails the call, and in that case the
                            // PDB is not written either.
                            Log.Error(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.FailedToSaveArtifact, assemblyFileName));
                            return false;
                        }
                    }

                    if (pdbFileName.IsNotNullOrEmpty())
                    {
                        if (await SaveStreamToFile(pdbStream, pdbFileName, loggerName))
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavedArtifactTo, pdbFileName));
                        }
                        else
                        {
                            // A PDB that cannot be written only produces a warning, and the result
                            // stays true.
                            Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.FailedToSaveArtifact, pdbFileName));
                        }
                    }
                }

                return emitResult.Success;

            }
            catch (Exception ex)
            {
                Log.Error(loggerName, ex, false, String.Format(CultureInfo.InvariantCulture, Resources.CouldNotCompile, sourceFileName));
            }

            return false;
        });
    }
    
    /// <summary>
    /// Compiles several source files into one library with the same reference, emit, log and save
    /// steps as Compile, but without additional references. Each path is read and parsed in its own
    /// thread-pool task. Missing or blank files are skipped with a warning, and the call fails only
    /// if no file remains.
    /// </summary>
    public static async Task<bool> CompileMulti(string[] sourceFilePaths, string loggerName = "CompilerHelper",
        string logFileName = "", string assemblyFileName = "", string pdbFileName = "",
        OptimizationLevel optimization = OptimizationLevel.Debug,
        IEnumerable<Assembly>? assemblies = null)
    {
        var encoding = Encoding.UTF8;

        // Concurrent bags are used because the read tasks add to them at the same time. Their
        // enumeration order is unspecified, so the trees reach the compilation in no fixed
        // relation to the order of sourceFilePaths.
        ConcurrentBag<SyntaxTree> syntaxTrees = new ConcurrentBag<SyntaxTree>();
        var embeddedTexts = new ConcurrentBag<EmbeddedText>();
            
        //Creating syntaxTrees from files
        var tasks = new List<Task>();
        foreach (var sourceFilePath in sourceFilePaths)
        {
            tasks.Add(Task.Run(() =>
            {
                if (File.Exists(sourceFilePath))
                {
                    // Read and parse errors in these tasks are not caught here. Awaiting
                    // Task.WhenAll rethrows the first of them, so it escapes from this method.
                    var sourceCode = File.ReadAllText(sourceFilePath, Encoding.UTF8);

                    if (sourceCode.IsNotNullOrWhiteSpace())
                    {
                        //Creating syntax tree
                        var syntaxRootNode = CSharpSyntaxTree.ParseText(sourceCode, path: sourceFilePath, encoding: encoding).GetRoot() as CSharpSyntaxNode;

                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CreatingSyntaxTreeForX, sourceFilePath));

                        syntaxTrees.Add(CSharpSyntaxTree.Create(syntaxRootNode, path: sourceFilePath, encoding: encoding));
                            
                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CreatingEmbeddedTextForX, sourceFilePath));
                            
                        // Each file's raw bytes are embedded in the PDB under the same path as its
                        // tree, as in Compile.
                        embeddedTexts.Add(EmbeddedText.FromBytes(sourceFilePath, File.ReadAllBytes(sourceFilePath), SourceHashAlgorithm.Sha1));
                    }
                    else
                    {
                        Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SourceFileXWasEmpty, sourceFilePath));
                    }
                }
                else
                {
                    Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SourceFileXDoesNotExist, sourceFilePath));
                }
                
            }));
        }

        await Task.WhenAll(tasks);
            
        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CompilingFollowingScriptsToX, assemblyFileName));

        // If every path was missing or blank, there is nothing to compile and the call fails
        // before any reference is loaded.
        if (syntaxTrees.IsEmpty)
        {
            Log.Error(loggerName, Resources.InvalidSyntaxTree);
            return false;    
        }

        // Every requested path is traced, including those skipped above.
        sourceFilePaths.ToList().ForEach(sharedSourceFileName => Log.Trace(loggerName, " > '" + sharedSourceFileName + "'."));

        return await Task.Run(async () =>
        {
            try
            {
                //creating assembly params
                var compileOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                    false,
                    platform: Platform.X64,
                    optimizationLevel: optimization,
                    deterministic: true);

                assemblies ??= await GetDomainAssemblies();

                var metadataReferences = await GetAssemblyReferences(assemblies);
                // The assembly name is the file name part of assemblyFileName; for example,
                // "out/Scripts.dll" gives "Scripts.dll".
                CSharpCompilation compilation = CSharpCompilation.Create(Path.GetFileName(assemblyFileName), syntaxTrees, references: metadataReferences, options: compileOptions);

                using var assemblyStream = new MemoryStream();
                using var pdbStream = new MemoryStream();

                Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Emitting, assemblyFileName));

                var emitOptions = new EmitOptions(false, DebugInformationFormat.PortablePdb, pdbFileName.IsNullOrEmpty() ? null : Path.GetFileName(pdbFileName), defaultSourceFileEncoding: Encoding.UTF8);
                EmitResult emitResult = compilation.Emit(peStream: assemblyStream, pdbStream: pdbStream, embeddedTexts: embeddedTexts, options: emitOptions);

                Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Emitted, assemblyFileName));

                assemblyStream.Seek(0, SeekOrigin.Begin);
                pdbStream.Seek(0, SeekOrigin.Begin);

                if (emitResult.Success)
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Assembly, assemblyFileName) + Resources.CompiledSuccessfully);
                }
                else
                {
                    Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.Assembly, assemblyFileName) + Resources.FailedToCompile);
                }

                var compileLog = new StringBuilder(Environment.NewLine);

                // The log layout matches Compile's, but the source-file line is filled with
                // assemblyFileName.
                compileLog.AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.SourceFile, assemblyFileName))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.AssemblyFile, assemblyFileName))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.PDBFile, pdbFileName))
                    .AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.LogFile, logFileName));

                compileLog.AppendLine(Resources.ReferencedAssemblies);

                if (assemblies == null)
                {
                    compileLog.AppendLine(Resources.None);
                }
                else
                {
                    assemblies.ToList().ForEach(assembly => compileLog.AppendLine($" > '{assembly}'"));
                }

                emitResult.Diagnostics.ToList().ForEach(entry => compileLog.AppendLine(
                    $"{entry.Id} {entry.Severity} {entry.Location} {entry.GetMessage()}"));

                // Unlike Compile, no directory is created for the log. A path into a missing
                // directory raises DirectoryNotFoundException, which is an IOException, so it only
                // produces the warning below.
                if (logFileName.IsNotNullOrWhiteSpace())
                {
                    try
                    {
                        File.WriteAllText(logFileName, compileLog.ToString());
                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CompilationLogSavedTo, logFileName));
                    }
                    catch (IOException)
                    {
                        Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.UnableToSaveCompilationLog, logFileName));
                    }
                }
                
                if (emitResult.Success)
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SuccessfullyCompiled, assemblyFileName));

                    if (assemblyFileName.IsNotNullOrEmpty())
                    {
                        if (await SaveStreamToFile(assemblyStream, assemblyFileName, loggerName))
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavedArtifactTo, assemblyFileName));
                        }
                        else
                        {
                            // As in Compile, failing to save the library makes the call fail.
                            Log.Error(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.FailedToSaveArtifact, assemblyFileName));
                            return false;
                        }
                    }

                    if (pdbFileName.IsNotNullOrEmpty())
                    {
                        if (await SaveStreamToFile(pdbStream, pdbFileName, loggerName))
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.SavedArtifactTo, pdbFileName));
                        }
                        else
                        {
                            // As in Compile, a PDB that cannot be written only produces a warning.
                            Log.Warn(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.FailedToSaveArtifact, pdbFileName));
                        }
                    }
                }

                // The streams are closed here and disposed again by their using declarations,
                // which does no harm for memory streams.
                assemblyStream?.Close();
                pdbStream?.Close();

                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (AssemblyLoadContext.GetLoadContext(typeof(CSharpScriptCompilerHelper).Assembly) == null)
                {
                    Log.Error(loggerName, Resources.LoadContextNull);
                    return false;
                }

                return emitResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception from reference loading, emitting or saving is logged with the
                // assembly path and returned as false.
                Log.Error(loggerName, ex, false, String.Format(CultureInfo.InvariantCulture, Resources.CouldNotCompile, assemblyFileName));
            }

            return false;
        });
    }
}
