/*
 * Checks whether a CodeMeter license entry with one fixed firm code and product code can be
 * reached, and returns true only when such an entry is found. CheckLicenseAccesibility opens a
 * shared access through the local and LAN subsystems, lists every entry for the firm code, logs
 * each entry, then looks for the exact firm and product pair. Each failure is logged. Only the
 * access-object failure and a caught exception also show a message box, through the static
 * MainWindow, so it must be set first for that box to appear.
 */
namespace Tools.TORDENEX;

internal static class LicenseFinder {
    private static MainWindow? _mainWindow;

    /// <summary>
    /// The getter removes the null warning but still returns null until a window is assigned, which
    /// is why callers use ?. on it.
    /// </summary>
    public static MainWindow MainWindow {
        get {
            return _mainWindow!;
        }

        set {
            if (value != _mainWindow) {
                _mainWindow = value;
            }
        }
    }

    /// <summary>
    /// Every exit returns false except the final return, which is reached only after a matching
    /// entry is found, whether or not the release call succeeds.
    /// </summary>
    public static bool CheckLicenseAccesibility() {
        try {
            var api = new CodeMeter.Api();
            CodeMeter.CmAccess2? access = new CodeMeter.CmAccess2();

            if (access is null) {
                // Flattens the resource text onto one log line: "A\r\nB" becomes "A\r B" after the
                // first Replace and "A B" after the second.
                string rawDebugMessage = Properties.Resources.WibuAPIFailedToStart.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                Logging.Log.Error("Config Patch Builder", rawDebugMessage);
                _ = (MainWindow?.ShowMessage(true, Properties.Resources.AppName, Properties.Resources.WibuAPIFailedToStart));
                return false;
            }

            // The options are OR-ed into Ctrl, so any flags already set there are kept.
            access.Ctrl |= CodeMeter.CmAccess.Option.Force;
            access.Ctrl |= CodeMeter.CmAccess.Option.StationShare;
            // These codes must stay equal to the firm code passed at 45 and the pair tested at 68,
            // or a present license will not be matched.
            access.FirmCode = 6000171;
            access.ProductCode = 160;

            // A null result ends the check with an Info log and no message box.
            var sharedAccess = api.CmAccess2(CodeMeter.CmAccessOption.LocalLan | CodeMeter.CmAccessOption.Subsystem, access);
            if (sharedAccess is null) {
                string rawDebugMessage = Properties.Resources.WibuAPIAccessFailed.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                Logging.Log.Info("Config Patch Builder", rawDebugMessage);
                return false;
            }

            var boxInfo = new CodeMeter.CmBoxInfo();
            CodeMeter.CmGetBoxContentsOption options = CodeMeter.CmGetBoxContentsOption.AllEntries;
            uint firmCode = 6000171;
            // An empty array means no entries exist for the firm code.
            CodeMeter.CmBoxEntry2[] containers = api.CmGetBoxContents2(sharedAccess, options, firmCode, boxInfo);

            if (containers.Length == 0) {
                string rawDebugMessage = Properties.Resources.CouldNotFindValidLicenseContainer.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                // The error text and code are read straight after the listing call, so they
                // describe that call.
                string? errorText = api.CmGetLastErrorText();
                CodeMeter.ErrorCodes2? error = api.CmGetLastErrorCode2();

                Logging.Log.Info("Config Patch Builder", rawDebugMessage);
                Logging.Log.Info("Config Patch Builder", $"  {error} : {errorText}");

                return false;
            }
            else {
                string rawDebugMessage = Properties.Resources.LicensesFound.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                Logging.Log.Debug("Config Patch Builder", rawDebugMessage);
                // Entries are numbered from 1 in the debug log.
                int i = 1;
                foreach (CodeMeter.CmBoxEntry2 container in containers) {
                    Logging.Log.Debug("Config Patch Builder", $"  Entry={i++} FC:PC={container.FirmCode}:{container.ProductCode}, FM={container.FeatureMap}, Q={container.LicenseQuantity}, LQF={container.LicenseQuantityFlags}, Expiration={container.ExpirationTime.GetDateTime()}");
                }

                bool validLicenseFound = false;
                // The loop does not stop at the first match, and any one matching entry among
                // duplicates is enough to set the flag.
                foreach (CodeMeter.CmBoxEntry2 container in containers) {
                    if (container.FirmCode == 6000171 && container.ProductCode == 160) {
                        validLicenseFound = true;
                    }
                }

                if (!validLicenseFound) {
                    string finalDebugMessage = Properties.Resources.CouldNotFindValidLicense;
                    rawDebugMessage = finalDebugMessage.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);

                    Logging.Log.Info("Config Patch Builder", rawDebugMessage);

                    if (containers.Length != 0) {
                        finalDebugMessage = Properties.Resources.LicensesFound;
                        rawDebugMessage = finalDebugMessage.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                        Logging.Log.Debug("Config Patch Builder", rawDebugMessage);
                        // The entries are logged a second time here, by firm and product code,
                        // next to the not-found message.
                        foreach (CodeMeter.CmBoxEntry2 container in containers) {
                            Logging.Log.Debug("Config Patch Builder", $"  FC:PC={container.FirmCode}:{container.ProductCode}, FM{container.FeatureMap}, Q{container.LicenseQuantity}, EXP{container.ExpirationTime.GetDateTime()}, EXP{container.LicenseQuantityFlags}");
                            finalDebugMessage += $"{Environment.NewLine}FC:PC={container.FirmCode}:{container.ProductCode}";
                        }
                    }

                    return false;
                }

                // The shared access is released only on the success path, and a failed release is
                // logged as an error but still returns true.
                if (!api.CmRelease(sharedAccess)) {
                    string rawDebugMessage2 = Properties.Resources.UnableToReleaseCodemeterAPI.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
                    string errorText = api.CmGetLastErrorText();
                    CodeMeter.ErrorCodes2 errorCode = api.CmGetLastErrorCode2();

                    Logging.Log.Error("Config Patch Builder", rawDebugMessage2);
                    Logging.Log.Error("Config Patch Builder", $"  {errorCode} : {errorText}");
                }
            }
        }
        catch (Exception ex) {
            // Any exception from the calls above ends in a Fatal log, a message box if a window is
            // set, and false.
            string rawDebugMessage = Properties.Resources.WibuAPIException.Replace("\n", " ", StringComparison.InvariantCulture).Replace("\r", "", StringComparison.InvariantCulture);
            Logging.Log.Fatal("Config Patch Builder", ex, false, rawDebugMessage);
            _ = (MainWindow?.ShowMessage(true, Properties.Resources.AppName, Properties.Resources.WibuAPIException));
            return false;
        }

        return true;
    }
}
