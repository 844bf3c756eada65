using System.Security.Cryptography;
using System.Text;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// Compares the SHA-256 of a script's source with the one stored in a checksum file beside
    /// the compiled dll, so a script is only compiled again when its source has changed.
    /// </summary>
    public class FileChecksum : IDisposable
    {
        private readonly SHA256 _sha = SHA256.Create();
        private readonly IEnumerable<string> _sourceFileNames;
        private readonly string _checksumFileName;

        public FileChecksum(string sourceFileName, string checksumFileName)
            : this(new[] { sourceFileName }, checksumFileName)
        {
        }

        protected FileChecksum(IEnumerable<string> sourceFileNames, string checksumFileName)
        {
            _sourceFileNames = sourceFileNames;
            _checksumFileName = checksumFileName;
        }

        /// <summary>
        /// True when the stored checksum matches the sources; false when it differs, when no
        /// checksum was stored or when a source is missing.
        /// </summary>
        public bool CheckSum()
        {
            var checksum = ComputeChecksum();
            return checksum != null && File.Exists(_checksumFileName) && File.ReadAllText(_checksumFileName).Trim() == checksum;
        }

        /// <summary>
        /// Stores the checksum of the sources as they are now; nothing is stored while a source is
        /// missing.
        /// </summary>
        public void WriteChecksum()
        {
            var checksum = ComputeChecksum();
            if (checksum == null)
            {
                return;
            }

            var directory = Path.GetDirectoryName(_checksumFileName);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(_checksumFileName, checksum);
        }

        /// <summary>
        /// The hashes of the single files are sorted before they are combined, so the order in
        /// which the sources are given does not matter.
        /// </summary>
        private string? ComputeChecksum()
        {
            var hashes = new List<string>();
            foreach (var sourceFileName in _sourceFileNames)
            {
                if (!File.Exists(sourceFileName))
                {
                    return null;
                }

                hashes.Add(Convert.ToHexString(_sha.ComputeHash(File.ReadAllBytes(sourceFileName))));
            }

            hashes.Sort(StringComparer.Ordinal);
            return Convert.ToHexString(_sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", hashes))));
        }

        public void Dispose()
        {
            _sha.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The checksum of several sources compiled into one dll.
    /// </summary>
    public class MultiFileChecksum : FileChecksum
    {
        public MultiFileChecksum(IEnumerable<string> sourceFileNames, string checksumFileName)
            : base(sourceFileNames, checksumFileName)
        {
        }
    }
}
