using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.Parsing;
using System.Text.RegularExpressions;
using Tools.ModelExchanger.Plugins.Common;
using Tools.ModelExchanger.Plugins.Common.Extensions;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;
using Log = Tools.Logging.Log;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// Helper class for command line validator - defines common validators for use with model exchangers
    /// </summary>
    public class CommandLineHelper
    {
        /// <summary>
        /// Returns the highest numeric index among the sibling folders whose full path starts with
        /// the given path, or 0 when none is found. For "C:\out\model_s" with siblings "model_s_2"
        /// and "model_s_10", 10 is returned.
        /// </summary>
        private static uint FindMaxFolderIndex(DirectoryInfo path)
        {

            // A root directory has no parent to search, so it counts as having no indexed folders.
            if (path.Parent == null)
                return 0;

            // Takes the text after the last underscore and drops leading 's' characters, so the
            // bare "model_s" folder yields "s", which parses as nothing and gives 0. Any
            // non-numeric tail also gives 0.
            return Directory
                .GetDirectories(path.Parent.FullName)
                .Where(x => x.StartsWith(path.FullName))
                .Select(x => uint.TryParse(x.Split("_").Last().TrimStart('s'), out var result) ? result : 0)
                .DefaultIfEmpty(0u)
                .Max();
        }

        /// <summary>
        /// Used to tell whether the command-line host started this process. In that case the
        /// overwrite and redirect dialogs are skipped because there is no interactive user to
        /// answer them.
        /// </summary>
        private static bool IsParentProcessCmd()
        {
            var parentName = NativeMethods.GetParentProcessAssemblyName();
            return parentName != null && parentName.Equals("ModelExchangerCmd.exe", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Creates an output file path from the provided directory, filename, suffix and type
        /// </summary>
        /// <param name="outputdirectory"></param>
        /// <param name="outputfilename"></param>
        /// <param name="outputsuffix"></param>
        /// <param name="outputtype"></param>
        /// <returns></returns>
        public static string ConstructOutputPath(string outputdirectory, string outputfilename, string outputsuffix, string outputtype)
        {
            // The "fbxa" type stands for textual FBX, which still gets the ordinary ".fbx"
            // extension on disk.
            if (outputtype == "fbxa")
            {
                return Path.Combine(outputdirectory, outputfilename) + outputsuffix + ".fbx";
            }
            else
            {
                return Path.Combine(outputdirectory, outputfilename) + outputsuffix + "." + outputtype;
            }
        }

        /// <summary>
        /// Checks wether an output file path with the current suffix already exists and returns and updated suffix if the path exists 
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        /// <param name="suffix"></param>
        /// <param name="extension"></param>
        /// <param name="forceOverwrite"></param>
        /// <returns></returns>
        public static string? FindNextAvailableSuffix(string directory, string fileName, string suffix, string extension, bool forceOverwrite = false)
        {
            // Returns the suffix to use for the output file, or null when the user cancels. With
            // forceOverwrite the existing suffix is kept, after a confirmation when interactive.
            // Without it, "_1", "_2" and so on are appended until the path is free. For "model" +
            // "_conv" + ".obj", with "model_conv.obj" and "model_conv_1.obj" present, the result
            // is "_conv_2".
            int counter = 0;
            extension = extension == "fbxa" ? "fbx" : extension;
            string outputPath = ConstructOutputPath(directory, fileName, suffix, extension);

            if (!File.Exists(outputPath)) { return suffix; }

            // Under the command-line host, forceOverwrite skips this branch and falls through to
            // the final else, which keeps the suffix without asking.
            if (forceOverwrite && !IsParentProcessCmd())
            {
                var answer = MEXHelper.AskQuestion("Overwrite warning", $"File {outputPath} exists. Overwrite?", "Yes,No", 1, 1);

                // Buttons are "Yes,No", so index 1 means No. The cancel index is also 1, so a
                // dismissed dialog is treated as No.
                if (answer == 1)
                {
                    Log.Info(Resources.LoggerName, "Operation cancelled by user.");
                    return null;
                }
                else
                {
                    return suffix;
                }
            }
            else if (!forceOverwrite)
            {
                string checkedPath = ConstructOutputPath(directory, fileName, suffix, extension);

                while (File.Exists(checkedPath))
                {
                    counter++;
                    checkedPath = ConstructOutputPath(directory, fileName, suffix + $"_{counter}", extension);
                }
                // A false result from the warning dialog is treated as a user cancel. Under the
                // command-line host, the redirect happens silently.
                if (!IsParentProcessCmd() && !MEXHelper.ShowWarning($"File '{outputPath}' already exists." + Environment.NewLine + $"Redirecting output to '{Path.GetFileName(checkedPath)}'", null, false))
                {
                    Log.Info(Resources.LoggerName, "Operation cancelled by user.");
                    return null;
                }
                // Reached only when the path existed, so counter is at least 1 here.
                return $"{suffix}_{counter}";
            }
            else { return suffix; }
        }

        #region "Common Options"

        /// <summary>
        /// Defines a common input option for the command line
        /// </summary>
        public static Option<FileInfo> InputOption { get; set; } =
            CreateOption<FileInfo>(
                "input",
                "i",
                "[defines input for exporter]",
                required: true);

        /// <summary>
        ///  Defines common output suffix option for the command line
        /// </summary>
        public static Option<string> OutputSuffixOption { get; set; } =
            CreateOption<string>(
                "output-suffix",
                "s",
                "Output suffix for output filename",
                required: true);

        /// <summary>
        ///  Defines common output iteration option for the command line
        /// </summary>
        public static Option<int> IterationOption { get; set; } =
            CreateOption<int>(
                "iterations",
                "x",
                "Enables multiple export and import iterations");

        /// <summary>
        /// Defines common current step option for the command line
        /// </summary>
        public static Option<int> CurrentStepOption { get; set; } =
            CreateOption<int>(
                "current-step",
                "y",
                "Is used with the -x option for multiple iterations");

        /// <summary>
        /// Defines common output type option for the command line
        /// </summary>
        public static Option<string> OutputTypeOption { get; set; } =
            CreateOption<string>(
                "output-type",
                "t",
                "Filetype for outputted file",
                required: true);

        /// <summary>
        /// Defines common output directory option for the command line
        /// </summary>
        public static Option<DirectoryInfo> OutputDirectoryOption { get; set; } =
            CreateOption<DirectoryInfo>(
                "output-directory",
                "d",
                "Defines the directory for outputted file");

        /// <summary>
        /// Defines common output filename option for the command line
        /// </summary>
        public static Option<string> OutputFileNameOption { get; set; } =
            CreateOption<string>(
                "output-filename",
                "f",
                "Defines root name (without extension) for outputted file");

        /// <summary>
        /// Defines common verbose flag for the command line
        /// </summary>
        public static Option<bool?> VerboseOption { get; set; } =
            CreateOption<bool?>(
                "verbose",
                "v",
                "Enables verbose logging on or off",
                required: false)
            .SetDefault(() => false);

        /// <summary>
        /// Defines common ascii flag for the command line
        /// </summary>
        public static Option<bool?> AsciiOption { get; set; } =
            CreateOption<bool?>(
                "ascii",
                "a",
                "Exports as textual FBX if enabled and supported by exporter",
                required: false)
            .SetDefault(() => false);

        /// <summary>
        /// Defines common forceOverwrite flag for the command line
        /// </summary>
        public static Option<bool?> ForceOverwriteOption { get; set; } =
            CreateOption<bool?>(
                "force-overwrite",
                "o",
                "Overwrites existing file on export or redirects output if false",
                required: false)
            .SetDefault(() => false);
        #endregion

        #region "Command Line Helper Utilities and Methods"

        /// <summary>
        /// Creates aliases for options to process both "--" and "-" as prefixes, which effectively equates "--alpha" and "-a"
        /// </summary>
        /// <param name="longForm"></param>
        /// <param name="shortForm"></param>
        /// <returns></returns>
        public static string[] CreateOptionAliases(string longForm, string shortForm)
        {
            // Besides "--long" and "-s", the short form is also accepted with "/" and "\"
            // prefixes, so "-i", "/i" and "\i" are all equivalent.
            return new string[]
            {
                "--" + longForm,
                "-" + shortForm,
                "/" + shortForm,
                "\\" + shortForm
            };
        }

        /// <summary>
        /// Helper method for creating CLI options
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="longForm"></param>
        /// <param name="shortForm"></param>
        /// <param name="description"></param>
        /// <param name="required"></param>
        /// <returns></returns>
        public static Option<T> CreateOption<T>(string longForm, string shortForm, string description = "", bool required = false)
        {
            // Create option with aliases
            var option = new Option<T>(CreateOptionAliases(longForm, shortForm), description);

            // Add a period to the description if it does not have one
            if (option.Description?.EndsWith('.') == false)
                option.Description += ".";

            // Add type to description
            var typeString = option.ValueType.Name;
            // For nullable option types the description shows the underlying name, for example
            // "Boolean" rather than "Nullable`1".
            var underlyingType = Nullable.GetUnderlyingType(typeof(T));
            if (underlyingType != null)
                typeString = underlyingType.Name;
            // The description ends with a trailing space after the closing bracket.
            option.Description += " [type: " + typeString + "] ";

            option.IsRequired = required;
            return option;
        }
        #endregion

        /// <summary>
        /// Creates the command line arguments from the input to plugin (path, suffix, type, flags, directory, filename)
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outputSuffix"></param>
        /// <param name="outputType"></param>
        /// <param name="outputDirectory"></param>
        /// <param name="outputFileName"></param>
        /// <param name="outputFileExtension"></param>
        /// <returns></returns>
        public static IEnumerable<string> CreateOutputArguments(
            string inputFile,
            string outputSuffix,
            string outputType,
            string? outputDirectory = null,
            string? outputFileName = null,
            string? outputFileExtension = null)
        {
            // Builds a throwaway command that holds only the options actually supplied, so that
            // parsing the synthetic arguments produces a context for the overload below.
            var dummyCommand = new Command("DummyCommand");

            var inputFilePath = new FileInfo(inputFile).FullName;
            // When iterative file names are enabled in the global settings, force-overwrite is
            // passed as False, so the overload below picks a free suffix instead of overwriting.
            var forceOverwrite = (!GlobalSettingsManager.IterativeFileNames).ToString();
            var exportAsAscii = GlobalSettingsManager.ExportAsAscii.ToString();

            var commandLineArguments = new List<string>
            {
                "--" + CommandLineHelper.InputOption.LongForm(), inputFilePath,
                "--" + CommandLineHelper.ForceOverwriteOption.LongForm(), forceOverwrite,
                "--" + CommandLineHelper.AsciiOption.LongForm(), exportAsAscii,
                "--" + CommandLineHelper.OutputTypeOption.LongForm(), outputType,
            };

            dummyCommand.AddOption(CommandLineHelper.InputOption);
            dummyCommand.AddOption(CommandLineHelper.ForceOverwriteOption);
            dummyCommand.AddOption(CommandLineHelper.AsciiOption);
            dummyCommand.AddOption(CommandLineHelper.OutputTypeOption);

            // An empty suffix is not passed to the parser. The overload still receives it directly
            // as its default.
            if (outputSuffix != "")
            {
                commandLineArguments.AddRange(new List<string>
                {
                    "--" + CommandLineHelper.OutputSuffixOption.LongForm(), outputSuffix
                });
                dummyCommand.AddOption(CommandLineHelper.OutputSuffixOption);
            }

            if (outputDirectory != null)
            {
                commandLineArguments.AddRange(new List<string>
                {
                    "--" + CommandLineHelper.OutputDirectoryOption.LongForm(), outputDirectory
                });

                dummyCommand.AddOption(CommandLineHelper.OutputDirectoryOption);
            }

            if (outputFileName != null)
            {
                commandLineArguments.AddRange(new List<string>
                {
                    "--" + CommandLineHelper.OutputFileNameOption.LongForm(), outputFileName
                });
                dummyCommand.AddOption(CommandLineHelper.OutputFileNameOption);
            }

            // The directory and file name passed here only act as parser inputs. The overload
            // recomputes them and returns its own set of arguments.
            return CreateOutputArguments(
                new InvocationContext(dummyCommand.Parse(commandLineArguments.ToArray())),
                outputSuffix,
                outputType,
                outputFileExtension);
        }

        /// <summary>
        /// Creates the command line arguments from the input to plugin (context, suffix, type) 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="outputSuffix"></param>
        /// <param name="outputType"></param>
        /// <param name="outputFileExtension"></param>
        /// <returns></returns>
        public static IEnumerable<string> CreateOutputArguments(InvocationContext context, string outputSuffix, string outputType, string? outputFileExtension = null)
        {
            // Returns only the output-side arguments: type, suffix, directory and a full output
            // path under the file-name option. An empty sequence means failure or a user cancel.
            var commandLineArguments = new List<string>();

            var inputFile = context.ParseResult.RootCommandResult.GetValueForOption(InputOption);
            // The null check on inputFile comes last, but earlier parts use null-propagation, so a
            // null input still leads to the error branch through File.Exists(null) returning
            // false.
            if (inputFile?.FullName == string.Empty || !File.Exists(inputFile?.FullName) || inputFile == null)
            {
                Log.Error(Resources.LoggerName, "Could not create output arguments. Unable to parse input path, or input file does not exist.");
                return Enumerable.Empty<string>();
            }
            // The output base name defaults to the input file name without its extension.
            var outputName = Path.GetFileNameWithoutExtension(inputFile.FullName);

            if (context.ParseResult.HasOption(CommandLineHelper.OutputFileNameOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputFileNameOption);
                if (value != null)
                    outputName = value;
            }

            string? outputDirectory = Path.GetDirectoryName(inputFile.FullName);
            if (context.ParseResult.HasOption(CommandLineHelper.OutputDirectoryOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputDirectoryOption);
                if (value != null)
                    outputDirectory = value.FullName;
            }

            // An explicit output directory must already exist at this point. The later creation
            // code only runs after this check has passed.
            if (outputDirectory == null || !Directory.Exists(outputDirectory))
            {
                Log.Error(Resources.LoggerName, "File path could not be found.");
                return Enumerable.Empty<string>();
            }

            var forceOverwrite = CommandLineHelper.ForceOverwriteOption.GetValueForBooleanOption(context.ParseResult);
            var exportAsAscii = CommandLineHelper.AsciiOption.GetValueForBooleanOption(context.ParseResult);

            if (context.ParseResult.HasOption(CommandLineHelper.OutputTypeOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputTypeOption);
                if (value != null)
                    outputType = value;
            }

            // Ascii output only applies to FBX targets. For other types the flag is ignored.
            if ((outputType == "fbx" || outputType == "fbxa") && exportAsAscii)
            {
                outputType = "fbxa";
            }

            commandLineArguments.Add("--" + CommandLineHelper.OutputTypeOption.LongForm());
            commandLineArguments.Add(outputType ?? string.Empty);

            if (context.ParseResult.HasOption(CommandLineHelper.OutputSuffixOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputSuffixOption);
                if (value != null)
                    outputSuffix = value;
            }
            // The extension defaults to the output type. If the type became "fbxa",
            // FindNextAvailableSuffix and ConstructOutputPath map it back to "fbx".
            if (outputFileExtension == null)
            {
                outputFileExtension = outputType;
            }

            if (context.ParseResult.HasOption(CommandLineHelper.IterationOption))
            {
                var currentStep = context.ParseResult.GetValueForOption(CommandLineHelper.CurrentStepOption);
                // With the iteration option, each step gets its own suffix, for example "_conv"
                // becomes "_conv_3" at step 3.
                outputSuffix += $"_{currentStep}";
            }

            if (context.ParseResult.HasOption(CommandLineHelper.OutputDirectoryOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputDirectoryOption);
                if (value != null)
                {
                    outputDirectory = value.FullName;
                    if (!Directory.Exists(outputDirectory))
                    {
                        Directory.CreateDirectory(outputDirectory);
                    }
                }
            }
            else
            {
                // Without an explicit directory, output goes next to the input file. When
                // iterating, it goes into a "<name>_s" folder family beside it.
                outputDirectory = inputFile.Directory?.FullName ?? string.Empty;

                if (context.ParseResult.HasOption(CommandLineHelper.IterationOption))
                {
                    var currentStep = context.ParseResult.GetValueForOption(CommandLineHelper.CurrentStepOption);
                    outputDirectory = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(inputFile?.FullName) + "_s");
                    // Step 1 starts a new run folder: "<name>_s" if it is free, otherwise
                    // "<name>_s_<max+1>". If only the bare folder exists, the max is 0 and "_1" is
                    // used.
                    if (currentStep == 1)
                    {
                        if (!Directory.Exists(outputDirectory))
                        {
                            Directory.CreateDirectory(outputDirectory);
                        }
                        else
                        {
                            var maxIndex = FindMaxFolderIndex(new DirectoryInfo(outputDirectory));
                            if (maxIndex == 0)
                            {
                                outputDirectory += "_1";
                            }
                            else
                            {
                                outputDirectory += $"_{maxIndex + 1}";
                            }
                            Directory.CreateDirectory(outputDirectory);
                        }
                    }
                    else
                    {
                        // Later steps reuse the newest run folder created by step 1. If none
                        // carries an index, the bare "<name>_s" folder is used.
                        var maxIndex = FindMaxFolderIndex(new DirectoryInfo(outputDirectory));
                        if (maxIndex > 0)
                        {
                            outputDirectory += $"_{maxIndex}";
                        }
                    }
                }
            }

            // The free-suffix search runs once the iteration step is appended and the output
            // folder is chosen, so it checks the very file this step writes.
            var result = CommandLineHelper.FindNextAvailableSuffix(outputDirectory ?? string.Empty, outputName, outputSuffix, outputFileExtension, forceOverwrite);
            if (result != null)
            {
                outputSuffix = result;
            }
            else
            {
                return Enumerable.Empty<string>();
            }

            commandLineArguments.Add("--" + CommandLineHelper.OutputSuffixOption.LongForm());
            commandLineArguments.Add(outputSuffix);

            commandLineArguments.Add("--" + CommandLineHelper.OutputDirectoryOption.LongForm());
            commandLineArguments.Add(outputDirectory ?? string.Empty);

            if (context.ParseResult.HasOption(CommandLineHelper.OutputFileNameOption))
            {
                var value = context.ParseResult.GetValueForOption(CommandLineHelper.OutputFileNameOption);
                if (value != null)
                    outputName = value;
            }

            // The file-name option carries the complete output path, not just the root name that
            // the option's description mentions; textual FBX ("fbxa") is written as ".fbx".
            var newPath = ConstructOutputPath(outputDirectory ?? string.Empty, outputName, outputSuffix, outputFileExtension);
            commandLineArguments.Add("--" + CommandLineHelper.OutputFileNameOption.LongForm());
            commandLineArguments.Add(newPath);

            return commandLineArguments;
        }
        /// <summary>
        /// Matches an argument against an option's short or long form after stripping leading
        /// dashes and then the characters in OptionExtensionMethods._paramAbbreviations.
        /// </summary>
        public static bool IsOption(string argument, Option option)
        {
            var arg = argument.TrimStart('-');
            arg = arg.TrimStart(OptionExtensionMethods._paramAbbreviations);

            var shortForm = option.ShortForm();
            var longForm = option.LongForm();

            if (arg == shortForm || arg == longForm)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validates the directory argument of a command. Sets an error if a directory is set and does not exist.
        /// </summary>
        /// <param name="symbol"></param>
        public static void DirectoryInfoValidator<T>(T symbol) where T : SymbolResult
        {
            string? errorMessage = null;
            // Only options are checked. Setting ErrorMessage to null on every other path clears
            // any earlier error on this symbol.
            if (symbol.Symbol is Option option)
            {
                var value = symbol.GetValueForOption(option) as DirectoryInfo;
                if (value != null && value.Exists is false)
                {
                    errorMessage = $"The directory {value} does not exist or the path is invalid.";
                    Log.Error(Resources.LoggerName, errorMessage);
                }
            }
            symbol.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Validates the file input argument of a command. Sets an error if a file path is set and does not exist.
        /// </summary>
        /// <param name="symbol"></param>
        public static void FileInfoValidator<T>(T symbol) where T : SymbolResult
        {
            string? errorMessage = null;
            if (symbol.Symbol is Option option)
            {
                var fileValue = symbol.GetValueForOption(option) as FileInfo;
                if (fileValue != null && fileValue.Exists is false)
                {
                    errorMessage = $"The file {fileValue} does not exist or the path is invalid.";
                    Log.Error(Resources.LoggerName, errorMessage);
                }
            }
            symbol.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Creates a command line validation rule, which checks that the given command line option is within the given range. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public static ValidateSymbolResult<SymbolResult> CreateValidator<T>(T minimum, T maximum) where T : IComparable
        {
            // Values below minimum or above maximum fail. Both bounds are inclusive.
            // Non-comparable or null values pass.
            return symbolResult =>
            {
                string? errorMessage = null;
                if (symbolResult.Symbol is Option option)
                {
                    if (typeof(IComparable).IsAssignableFrom(symbolResult.GetValueForOption(option)?.GetType()))
                    {
                        var value = symbolResult.GetValueForOption(option) as IComparable;
                        if (value != null && value.CompareTo(minimum) < 0 || value != null && value.CompareTo(maximum) > 0)
                        {
                            errorMessage = "The value for option " + option.Name + " is outside the allowed value domain.";
                            Log.Error(Resources.LoggerName, errorMessage);
                        }
                    }
                }
                symbolResult.ErrorMessage = errorMessage;
            };
        }

        /// <summary>
        ///  Creates a command line validation rule, which checks that the argument to a program matches a regular expression.
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static ValidateSymbolResult<SymbolResult> CreateValidator(Regex pattern)
        {
            return symbolResult =>
            {
                string? errorMessage = null;
                // Unlike the other validators, this one only checks arguments, not options.
                // Non-string values pass.
                if (symbolResult.Symbol is Argument argument)
                {
                    var text = symbolResult.GetValueForArgument(argument) as string;
                    if (text is not null && !pattern.IsMatch(text))
                    {
                        errorMessage = $"The value for argument {argument.Name} does not match regular expression constraint \"{pattern}\".";
                        Log.Error(Resources.LoggerName, errorMessage);
                    }
                }
                symbolResult.ErrorMessage = errorMessage;
            };
        }

        /// <summary>
        /// Creates a command line validation rule, which checks that the command line option which should be of type T, is within the given domain. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="allowableValues"></param>
        /// <returns></returns>
        public static ValidateSymbolResult<SymbolResult> CreateValidator<T>(IEnumerable<T> allowableValues)
        {
            return symbolResult =>
            {
                string? errorMessage = null;
                if (symbolResult.Symbol is Option option)
                {
                    var value = symbolResult.GetValueForOption(option);
                    // A value that is not of type T, including null, passes without a check.
                    if (value is T)
                    {
                        var typedValue = (T)value;

                        if (!allowableValues.Contains(typedValue))
                        {
                            errorMessage = $"Illegal value {typedValue} for option {option.Name}. Allowed values: [{string.Join(",", allowableValues)}]";
                            Log.Error(Resources.LoggerName, errorMessage);
                        }
                    }
                }
                symbolResult.ErrorMessage = errorMessage;
            };
        }

        /// <summary>
        /// Creates a validation rule, which validates a command line option of type "string" with a given separator character on a domain of valid values.
        /// </summary>
        /// <param name="allowableValues"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static ValidateSymbolResult<SymbolResult> CreateValidator(IEnumerable<string> allowableValues, char? separator = null)
        {
            // Without a separator, the whole string must match one allowed value. With one, every
            // piece must match, so "a,,b" fails because of the empty piece.
            if (separator == null)
            {
                return CreateValidator<string>(allowableValues);
            }
            return symbolResult =>
            {
                string? errorMessage = null;
                if (symbolResult.Symbol is Option option)
                {
                    if (symbolResult.GetValueForOption(option) is string stringValue)
                    {
                        var stringValues = stringValue.Split(separator.Value).ToList();

                        if (stringValues.TrueForAll(v => allowableValues.Contains(v)) is false)
                        {
                            errorMessage = $"Incorrect value {stringValue} for option {option.Name}. Wrong syntax or one of the values provided is not allowed.";
                            Log.Error(Resources.LoggerName, errorMessage);
                        }
                    }
                }
                symbolResult.ErrorMessage = errorMessage;
            };
        }
    }
}
