/*
 * Adds extension methods for System.CommandLine options. They read an option's long and short
 * alias and read a nullable boolean switch from raw arguments or from a parse result. They also
 * chain validators, range checks and default values onto an option.
 */
using System.CommandLine;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.Properties;
using System.CommandLine.Parsing;
using OptionExtensions = System.CommandLine.OptionExtensions;

namespace Tools.ModelExchanger.Plugins.Common.Extensions
{
	public static class OptionExtensionMethods
	{
		public static char[] _paramAbbreviations = { '\\', '/', '-' };

		/// <summary>
		/// Takes the first alias starting with "--" and removes every "--"; First throws
		/// InvalidOperationException if no such alias exists.
		/// </summary>
		public static string LongForm(this Option o)
		{
			return o.Aliases.Where(@alias => @alias.StartsWith("--")).First().Replace("--", "");
		}

		/// <summary>
		/// Takes the first alias not starting with "--" and trims leading backslashes, slashes and
		/// dashes, so "-o" or "/o" gives "o".
		/// </summary>
		public static string ShortForm(this Option o)
		{
			return o.Aliases
				.Where(@alias => !@alias.StartsWith("--")).First()
				.TrimStart(_paramAbbreviations);
		}

		/// <summary>
		/// Parses args against this option alone. Absent gives false. A bare switch or a value that
		/// fails to convert (logged as a warning) gives true. "--x false" gives false.
		/// </summary>
		public static bool GetValueForBooleanOption(this Option<bool?> option, string[] args)
		{
			var result = option.Parse(args);
			if (result.HasOption(option))
			{
				try
				{
					var value = result.GetValueForOption(option);
					if (value.HasValue)
					{
						return value.Value;
					}
				}
				catch (Exception e)
				{
					Log.Warn(Resources.AppName,
						$"Treating bool option {option.Name} as true, potential provided value was incompatible.", e);
				}

				return true;
			}

			return false;
		}

		public static Option<T> AddValueValidator<T>(this Option<T> option, ValidateSymbolResult<SymbolResult> validator)
		{
			option.AddValidator(validator);
			return option;
		}

		/// <summary>
		/// Example: a range of 1 to 10 appends " [domain: 1-10] " to the description.
		/// </summary>
		public static Option<T> AddDomain<T>(this Option<T> option, T minimumValue, T maximumValue)
			where T : IComparable
		{
			var o = option.AddValueValidator(CommandLineHelper.CreateValidator(minimumValue, maximumValue));
			o.Description += $" [domain: {minimumValue}-{maximumValue}] ";
			return o;
		}

		public static Option<T> SetDefault<T>(this Option<T> option, Func<T> getDefaultValue)
		{
			// The factory runs once, immediately, so the default is fixed when the option is built
			// rather than at parse time.
			option.SetDefaultValue(getDefaultValue());
			return option;
		}

		public static bool GetValueForBooleanOption(this Option<bool?> option, ParseResult? parseResult)
		{
			// The parse result is dereferenced without a null check; a present switch with no
			// value counts as true.
			if (parseResult!.HasOption(option))
			{
				return parseResult.GetValueForOption(option) ?? true;
			}

			return false;
		}
	}
}
