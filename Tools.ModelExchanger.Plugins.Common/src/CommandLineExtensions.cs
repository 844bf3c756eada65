namespace Tools.ModelExchanger.Plugins.Common;

using System.CommandLine.Parsing;
using System.ComponentModel;

public static class CommandLineExtensions
{
    /// <summary>
    /// Intended as a System.CommandLine validator; it sets ErrorMessage instead of throwing, and
    /// any parse failure leaves reporting to the parser.
    /// </summary>
    public static void ValidateInRange<T>(SymbolResult symbol, T min, T max) where T : struct
    {
        foreach (var token in symbol.Tokens)
            try
            {
                // create the typeconverter based on the genereic type and 
                // parse the value that passed via the SymbolResult
                dynamic? val = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(token.Value);
                // A null conversion stops checking of all remaining tokens, not just this one.
                if (val is null) return;

                // dynamic lets the comparison operators bind at run time, since the struct
                // constraint gives T no operators.
                if (val < min || val > max)
                    // The symbol is the option itself when the check is added to an option, or
                    // the option's argument; the error message names the option
                    if ((symbol as OptionResult ?? symbol.Parent as OptionResult) is { Token: { } } option)
                    {
                        string optionName = option.Token.Value;
                        var errormessage = "Option " + optionName + " out of valid range: " +
                                           min.ToString() + " to " + max.ToString();
                        Tools.Logging.Log.Debug(Properties.Resources.LoggerName, errormessage, true);
                        symbol.ErrorMessage = errormessage;
                    }
            }
            catch (ArgumentNullException)
            {
                return;
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (NotSupportedException)
            {
                return;
            }
    }
}
