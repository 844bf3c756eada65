/*
 * Tests the shared command-line helpers: options built with aliases and a type hint, the
 * validators attached to options and arguments, and the turning of a parsed invocation into the
 * argument list for an output step. Each test builds its own RootCommand, parses a string or wraps
 * the parse in an InvocationContext, and then checks the errors or the values read back. The tests
 * that look at files work inside a TempFolder, so existence checks and numbered names see only
 * what the test made. Context supplies the option set that CreateOutputArguments reads.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.Text.RegularExpressions;
using Tools.ModelExchanger.Plugins.Common.Extensions;
using Tools.ModelExchanger.Plugins.Common.IO;
using Xunit;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class CommandLineTests
{
    [Fact]
    public void Command_WithSharedOptionsAndAliases_ParsesTypedValues()
    {
        var count = CommandLineHelper.CreateOption<int>("count", "c", "How many");
        var command = new RootCommand();
        command.AddOptions(new Option[] { CommandLineHelper.InputOption, count, CommandLineHelper.VerboseOption });
        command.UseOutputFile(new[] { "obj", "fbx" }, allowAscii: true);

        // Mixes a long option name, a slash-prefixed alias and the output options that
        // UseOutputFile added, and all of them must parse with no errors.
        var result = command.Parse("--input in.obj /c 3 -t fbx -a");

        Assert.Empty(result.Errors);
        Assert.Equal(3, result.GetValueForOption(count));
        Assert.Equal("in.obj", result.GetValueForOption(CommandLineHelper.InputOption)!.Name);
        Assert.Equal("fbx", result.GetValueForOption(CommandLineHelper.OutputTypeOption));
        Assert.True(CommandLineHelper.AsciiOption.GetValueForBooleanOption(result));
        // Verbose is not given, so its boolean value reads as false.
        Assert.False(CommandLineHelper.VerboseOption.GetValueForBooleanOption(result));
        // A backslash prefix in front of the alias also matches the option.
        Assert.True(CommandLineHelper.IsOption("\\c", count));
        // The description ends in a "[type: ...]" tag that holds the value type's name, which is
        // Int32 for an int option.
        Assert.Equal("Int32", count.Description!.Split("[type: ")[1].TrimEnd(' ', ']'));
        // The input option is required.
        Assert.NotEmpty(command.Parse("-c 3").Errors);
    }

    /// <summary>
    /// Each pair of cases sits on either side of one validator's edge: AddDomain(1, 10) accepts 10
    /// and rejects 11, ValidateInRange(1, 5) accepts 5 and rejects 6, and the list allows only "a"
    /// or "b". With ',' each piece is checked, so the empty piece in "a,,b" fails. The regex allows
    /// lowercase letters only, so "ab1" fails, and the directory and file validators reject paths
    /// that do not exist.
    /// </summary>
    [Theory]
    [InlineData("range", "-v 10", false)]
    [InlineData("range", "-v 11", true)]
    [InlineData("inRange", "-v 5", false)]
    [InlineData("inRange", "-v 6", true)]
    [InlineData("list", "-v b", false)]
    [InlineData("list", "-v c", true)]
    [InlineData("separator", "-v a,b", false)]
    [InlineData("separator", "-v a,,b", true)]
    [InlineData("regex", "abc", false)]
    [InlineData("regex", "ab1", true)]
    [InlineData("directory", "-v {temp}", false)]
    [InlineData("directory", "-v {temp}/missing", true)]
    [InlineData("file", "-v {temp}/missing.obj", true)]
    public void Validators_RejectOnlyValuesOutsideTheirDomain(string validator, string arguments, bool fails)
    {
        using var temp = new TempFolder();
        var command = new RootCommand();
        switch (validator)
        {
            case "range":
                command.AddOption(CommandLineHelper.CreateOption<int>("value", "v").AddDomain(1, 10));
                break;
            case "inRange":
                var inRange = CommandLineHelper.CreateOption<int>("value", "v");
                inRange.AddValidator(result => CommandLineExtensions.ValidateInRange(result, 1, 5));
                command.AddOption(inRange);
                break;
            case "list":
                command.AddOption(CommandLineHelper.CreateOption<string>("value", "v")
                    .AddValueValidator(CommandLineHelper.CreateValidator(new[] { "a", "b" })));
                break;
            case "separator":
                command.AddOption(CommandLineHelper.CreateOption<string>("value", "v")
                    .AddValueValidator(CommandLineHelper.CreateValidator(new[] { "a", "b" }, ',')));
                break;
            case "regex":
                var argument = new Argument<string>("name");
                argument.AddValidator(CommandLineHelper.CreateValidator(new Regex("^[a-z]+$")));
                command.AddArgument(argument);
                break;
            case "directory":
                var directory = CommandLineHelper.CreateOption<DirectoryInfo>("value", "v");
                directory.AddValidator(CommandLineHelper.DirectoryInfoValidator);
                command.AddOption(directory);
                break;
            case "file":
                var file = CommandLineHelper.CreateOption<FileInfo>("value", "v");
                file.AddValidator(CommandLineHelper.FileInfoValidator);
                command.AddOption(file);
                break;
        }

        // The {temp} placeholder becomes the test folder, so the existing-directory case points at
        // a real directory.
        var errors = command.Parse(arguments.Replace("{temp}", temp.Path)).Errors;

        // Only whether any error came up is compared, not which one.
        Assert.Equal(fails, errors.Count > 0);
    }

    [Fact]
    public void CreateOutputArguments_AsciiFbxWithSuffix_NamesFbxFileBesideInput()
    {
        using var temp = new TempFolder();
        var input = temp.File("model.obj", "");

        // With -t fbx and -a true the output type becomes "fbxa", and the file name is the input
        // name, then the suffix, then ".fbx", in the input's folder: model + _conv + .fbx gives
        // model_conv.fbx.
        var arguments = CommandLineHelper.CreateOutputArguments(
            Context("-i", input, "-s", "_conv", "-t", "fbx", "-a", "true"), "", "obj");

        Assert.Equal(new[]
        {
            "--output-type", "fbxa", "--output-suffix", "_conv",
            "--output-directory", temp.Path, "--output-filename", Path.Combine(temp.Path, "model_conv.fbx")
        }, arguments);
        // No input file, no arguments.
        Assert.Empty(CommandLineHelper.CreateOutputArguments(Context("-i", temp.File("none.obj"), "-t", "fbx"), "", "obj"));
    }

    /// <summary>
    /// Run folders model_s, model_s_2 and model_s_10 exist. The highest number is 10, so step 1
    /// expects a new folder numbered 11, while step 2 expects the latest existing folder,
    /// model_s_10.
    /// </summary>
    [Theory]
    [InlineData(1, "model_s_11")]
    [InlineData(2, "model_s_10")]
    public void CreateOutputArguments_Iterations_UseNumberedRunFolders(int step, string folder)
    {
        using var temp = new TempFolder();
        var input = temp.File("model.obj", "");
        foreach (var existing in new[] { "model_s", "model_s_2", "model_s_10" })
        {
            Directory.CreateDirectory(Path.Combine(temp.Path, existing));
        }
        // A file beside the input without the step part is not what a step writes.
        temp.File("model_it.obj", "");

        var arguments = CommandLineHelper.CreateOutputArguments(
            Context("-i", input, "-t", "obj", "-x", "3", "-y", step.ToString()), "_it", "obj").ToList();

        Assert.Equal(Path.Combine(temp.Path, folder), arguments[arguments.IndexOf("--output-directory") + 1]);
        // The output file name is the last argument: the input name, "_it", "_" and the step
        // number, in the run folder.
        Assert.Equal(Path.Combine(temp.Path, folder, $"model_it_{step}.obj"), arguments.Last());
    }

    [Fact]
    public void FindNextAvailableFileName_TakesTheFirstFreeNumber()
    {
        using var temp = new TempFolder();
        var taken = temp.File("x.obj", "");
        temp.File("x_1.obj", "");

        // x.obj and x_1.obj are taken, so the first free number is 2; y.obj is free and comes back
        // unchanged.
        Assert.Equal(temp.File("x_2.obj"), PathProvider.FindNextAvailableFileName(taken, false));
        Assert.Equal(temp.File("y.obj"), PathProvider.FindNextAvailableFileName(temp.File("y.obj"), false));
        // Nothing named y exists in the folder, so the suffix "_s" is kept as it is.
        Assert.Equal("_s", CommandLineHelper.FindNextAvailableSuffix(temp.Path, "y", "_s", "fbxa"));
    }

    /// <summary>
    /// Builds a context over a command that knows every option CreateOutputArguments reads; the
    /// strings are parsed as separate tokens.
    /// </summary>
    private static InvocationContext Context(params string[] arguments)
    {
        var command = new RootCommand();
        command.AddOptions(new Option[]
        {
            CommandLineHelper.InputOption, CommandLineHelper.OutputSuffixOption, CommandLineHelper.OutputTypeOption,
            CommandLineHelper.AsciiOption, CommandLineHelper.IterationOption, CommandLineHelper.CurrentStepOption
        });
        return new InvocationContext(command.Parse(arguments));
    }
}
