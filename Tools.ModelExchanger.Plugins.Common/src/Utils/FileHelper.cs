namespace Tools.ModelExchanger.Plugins.Common.Utils
{
    public static class FileHelper
    {
        /// <summary>
        /// True for a path fixed to a drive or root, false for a relative one such as
        /// "icons\a.png" or "C:a.png".
        /// </summary>
        public static bool IsFullPath(string path)
        {
            return Path.IsPathFullyQualified(path);
        }
    }
}
