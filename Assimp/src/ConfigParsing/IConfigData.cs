namespace Assimp.ConfigParsing
{
    /// <summary>
    /// A handler of one kind of config data that ConfigFile holds and shares its root entry with.
    /// </summary>
    public interface IConfigData
    {
        /// <summary>
        /// Parses the handler's entry and populates the handler to be used later on.
        /// </summary>
        void Parse();
    }
}
