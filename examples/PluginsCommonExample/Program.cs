using System.CommandLine;
using Tools.ModelExchanger.Plugins.Common;
using Tools.ModelExchanger.Plugins.Common.Extensions;

// Builds a command line with the library's options, parses this program's own arguments and runs
// the program they name through ExternalProcess, printing what it writes and its exit code.
// Example: PluginsCommonExample -e seq -g 1 3 -v true
var executable = CommandLineHelper.CreateOption<string>("executable", "e", "Program to run", required: true);
var arguments = CommandLineHelper.CreateOption<string[]>("arguments", "g", "Arguments handed to the program");
arguments.AllowMultipleArgumentsPerToken = true;
var command = new RootCommand("Runs a program and prints its output.");
command.AddOptions(new Option[] { executable, arguments, CommandLineHelper.VerboseOption });

var parsed = command.Parse(args);
if (parsed.Errors.Count > 0)
{
    foreach (var error in parsed.Errors)
    {
        Console.Error.WriteLine(error.Message);
    }
    return 1;
}

var process = new ExternalProcess();
if (CommandLineHelper.VerboseOption.GetValueForBooleanOption(parsed))
{
    process.OnOutputAdded += (_, e) => Console.WriteLine($"[line] {e.Text}");
}

var result = await process.Run(parsed.GetValueForOption(executable)!, parsed.GetValueForOption(arguments)?.ToList() ?? new List<string>());
Console.Write(result.Output);
Console.Error.Write(result.Errors);
Console.WriteLine($"Exit code: {result.ExitCode}");
return result.ExitCode;
