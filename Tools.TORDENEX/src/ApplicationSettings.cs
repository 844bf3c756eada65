/*
 * Holds three string settings, each starting empty: the last opened file and two locations.
 */
namespace Tools.TORDENEX;

public class ApplicationSettings
{
    public string LastFileOpened = "";
    public string DefaultAddonLocation = "";
    public string VBSInstallationDirectory = "";
}
