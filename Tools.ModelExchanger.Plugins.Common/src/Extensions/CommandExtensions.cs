/*
 * Adds options and help output to System.CommandLine commands. UseOutputFile attaches the output
 * path, suffix, directory and type options, plus an optional ASCII option. It fills the path and
 * type descriptions with the accepted formats and gives all four options the same required flag.
 * PrintHelp writes help to the console using a layout of the library's default sections, with a
 * custom options section that drops help and version. The help text is sized to the console buffer
 * width, read through Win32 calls, or to 120 columns when that width cannot be read.
 */
using System.CommandLine;
using System.CommandLine.Help;
using System.CommandLine.IO;
using System.Runtime.InteropServices;
using Tools.ModelExchanger.Plugins.Common.IO;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common.Extensions
{
	using System.CommandLine.Help;
	using System.IO;
	using System.Linq;

	public static class CommandExtensions
	{
		#region Private Methods

		/// <summary>
		/// Splits on line breaks, then cuts each over-long paragraph after the last whitespace
		/// within maxWidth, or hard at maxWidth if there is none; whitespace stays at the end of
		/// each line. Example with maxWidth 10: "hello world again" gives "hello ", "world ",
		/// "again".
		/// </summary>
		private static IEnumerable<string> WrapText(string text, int maxWidth)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				yield break;
			}

			var paragraphs = text.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);

			foreach (var paragraph in paragraphs)
			{
				if (paragraph.Length <= maxWidth)
				{
					yield return paragraph;
				}
				else
				{
					var i = 0;
					while (i < paragraph.Length)
					{
						// A remainder exactly maxWidth long does not take this branch and is
						// scanned for whitespace like a longer one.
						if (paragraph.Length - i < maxWidth)
						{
							yield return paragraph.Substring(i);
							break;
						}

						var wrapPoint = -1;
						for (var x = 0; x + i < paragraph.Length && x < maxWidth; x++)
						{
							if (char.IsWhiteSpace(paragraph[i + x]))
							{
								wrapPoint = x + 1;
							}
						}

						if (wrapPoint == -1)
						{
							wrapPoint = maxWidth;
						}

						yield return paragraph.Substring(i, wrapPoint);

						i += wrapPoint;
					}
				}
			}
		}

		private static void WriteHeading(string heading, string description, TextWriter writer)
		{
			const string indent = "  ";

			if (!string.IsNullOrWhiteSpace(heading))
			{
				writer.WriteLine(heading);
			}

			if (!string.IsNullOrWhiteSpace(description))
			{
				// With a width this large, every paragraph of the description is written whole on
				// one indented line.
				var maxWidth = int.MaxValue - indent.Length;
				foreach (var line in WrapText(description, maxWidth))
				{
					writer.Write(indent);
					writer.WriteLine(line);
				}
			}
		}

		private static HelpSectionDelegate OptionsSection()
		{
			return ctx =>
			{
				var resultsToDisplay = new List<TwoColumnHelpRow>();
				var addedOptions = new HashSet<Option>();
				foreach (var opt in ctx.Command.Options)
				{
					// Hidden options and repeats of the same option instance are skipped, and help
					// and version are filtered out by name.
					if (!opt.IsHidden && addedOptions.Add(opt))
					{
						if (opt.Name != "help" && opt.Name != "version")
						{
							resultsToDisplay.Add(ctx.HelpBuilder.GetTwoColumnRow(opt, ctx));
						}
					}
				}
				WriteHeading(ctx.HelpBuilder.LocalizationResources.HelpOptionsTitle(), null, ctx.Output);
				ctx.HelpBuilder.WriteColumns(resultsToDisplay, ctx);
				ctx.Output.WriteLine();
			};
		}

		private static IEnumerable<HelpSectionDelegate> GetLayout()
		{
			yield return HelpBuilder.Default.SynopsisSection();
			yield return HelpBuilder.Default.CommandUsageSection();
			yield return HelpBuilder.Default.CommandArgumentsSection();
			yield return OptionsSection();
			yield return HelpBuilder.Default.SubcommandsSection();
			yield return HelpBuilder.Default.AdditionalArgumentsSection();
		}

		#endregion

		/// <summary>
		/// The required flag applies to the file name, suffix, directory and type options alike;
		/// the ASCII option is only added when allowAscii is true and keeps its own settings.
		/// </summary>
		public static void UseOutputFile(
			this Command command,
			IEnumerable<string> acceptedFormats,
			bool allowAscii = false,
			bool required = false)
		{
			var outputOption = CommandLineHelper.OutputFileNameOption;
			outputOption.Description =
				$"Path to the output file. Use an absolute path in double quotes. Accepted formats: {string.Join(",", acceptedFormats)}";
			outputOption.IsRequired = required;

			command.AddOption(outputOption);

			var outputSuffixOption = CommandLineHelper.OutputSuffixOption;
			outputSuffixOption.IsRequired = required;
			command.AddOption(outputSuffixOption);

			var outputDirectoryOption = CommandLineHelper.OutputDirectoryOption;
			outputDirectoryOption.IsRequired = required;
			command.AddOption(outputDirectoryOption);

			var typeOption = CommandLineHelper.OutputTypeOption;
			typeOption.Description =
				$"The output file extension. String. Accepted formats {string.Join(",", acceptedFormats)}";
			typeOption.IsRequired = required;
			command.AddOption(typeOption);

			if (allowAscii)
			{
				command.AddOption(CommandLineHelper.AsciiOption);
			}
		}

		public static void PrintHelp(this Command command)
		{
			// One column is subtracted from the width the help text is laid out to.
			var helpBuilder = new HelpBuilder(LocalizationResources.Instance, GetConsoleWidth() - 1);

			_ = new HelpContext(helpBuilder,
				command,
				Console.Out);

			// The layout ignores the context, so every command and subcommand gets the same
			// section order.
			helpBuilder.CustomizeLayout(
				_ => GetLayout());

			helpBuilder.Write(command, Console.Out);
		}

		/// <summary>
		/// Returns the screen buffer width (dwSize.X), which can be wider than the visible window.
		/// </summary>
		private static int GetConsoleWidth()
		{
			// gets the system "standard output" device.
			var hOut = NativeMethods.GetStdHandle(NativeMethods.STD_OUTPUT_HANDLE);

			if (hOut == NativeMethods.INVALID_HANDLE_VALUE)
			{
				Logging.Log.Error(Resources.LoggerName, NativeMethods.GetLastErrorAsString());
				return 120; // Fallback
			}

			var info = new NativeMethods.CONSOLE_SCREEN_BUFFER_INFO_EX();
			info.cbSize = (uint)Marshal.SizeOf(info);

			if (!NativeMethods.GetConsoleScreenBufferInfoEx(hOut, ref info))
			{
				// A failed buffer query is logged only at debug level, while an invalid handle is
				// logged as an error; both fall back to 120.
				Logging.Log.Debug(Resources.LoggerName, NativeMethods.GetLastErrorAsString());

				return 120; // Fallback
			}

			return info.dwSize.X;
		}

		public static void AddOptions(this Command c, IEnumerable<Option> options)
		{
			foreach (var option in options)
			{
				c.AddOption(option);
			}
		}
	}
}
