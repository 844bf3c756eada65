using System.Windows;

namespace Tools.TORDENEX;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Display name of the application. Being const, its value is compiled into any code that reads
    /// it.
    /// </summary>
    public const string AppName = "Config Patch Builder";
}
