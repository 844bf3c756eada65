namespace Assimp.ConfigParsing
{
    /// <summary>
    /// Handler for animation data of a config file.
    /// </summary>
    public class Animation : IConfigData
    {
        /// <summary>
        /// A struct object pointing to an Entry
        /// </summary>
        public Entry _entry;

        /// <summary>
        /// Animations are not read; this method does nothing.
        /// </summary>
        public void Parse() { }
    }
}
