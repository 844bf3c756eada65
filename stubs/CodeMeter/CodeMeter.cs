// Stand-in for the licence API (CodeMeter) that LicenseFinder.CheckLicenseAccesibility calls, which
// cannot be had here: only the members it calls. There is no licence server and no licence
// container, so every access request is refused and no licence is ever found: the licence check
// stays in force and the premium jobs stay locked. Nothing sets it otherwise.
using System;

namespace CodeMeter
{
    public class Api
    {
        private ErrorCodes2 _lastError = ErrorCodes2.NoError;

        /// <summary>
        /// Always refused: gives no access and records that no licence was found.
        /// </summary>
        public CmAccessHandle? CmAccess2(CmAccessOption option, CmAccess2 access)
        {
            _lastError = ErrorCodes2.NoLicenseFound;
            return null;
        }

        /// <summary>
        /// No container holds an entry.
        /// </summary>
        public CmBoxEntry2[] CmGetBoxContents2(CmAccessHandle? access, CmGetBoxContentsOption option, uint firmCode, CmBoxInfo boxInfo)
        {
            _lastError = ErrorCodes2.NoLicenseFound;
            return Array.Empty<CmBoxEntry2>();
        }

        /// <summary>
        /// There is never an access to release.
        /// </summary>
        public bool CmRelease(CmAccessHandle? access)
        {
            _lastError = ErrorCodes2.NoLicenseFound;
            return false;
        }

        public ErrorCodes2 CmGetLastErrorCode2()
        {
            return _lastError;
        }

        public string CmGetLastErrorText()
        {
            return _lastError == ErrorCodes2.NoError ? "" : "No licence was found.";
        }
    }

    /// <summary>
    /// An access granted by CmAccess2; the stand-in never grants one.
    /// </summary>
    public sealed class CmAccessHandle
    {
        private CmAccessHandle()
        {
        }
    }

    public class CmAccess2
    {
        public CmAccess.Option Ctrl { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
    }

    public static class CmAccess
    {
        [Flags]
        public enum Option
        {
            None = 0,
            Force = 1,
            StationShare = 2
        }
    }

    [Flags]
    public enum CmAccessOption
    {
        None = 0,
        LocalLan = 1,
        Subsystem = 2
    }

    public enum CmGetBoxContentsOption
    {
        AllEntries
    }

    public enum ErrorCodes2
    {
        NoError,
        NoLicenseFound
    }

    public class CmBoxInfo
    {
    }

    public class CmBoxEntry2
    {
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public uint FeatureMap { get; set; }
        public uint LicenseQuantity { get; set; }
        public uint LicenseQuantityFlags { get; set; }
        public CmTime ExpirationTime { get; set; } = new CmTime();
    }

    public class CmTime
    {
        public DateTime GetDateTime()
        {
            return DateTime.MinValue;
        }
    }
}
