namespace Tools.ModelExchanger.Plugins.Common.IO
{
    /// <summary>
    /// The paths PathProvider.GetPath resolves. Content, Log, Plugin, Scripts and Cache need a
    /// plugin name as the additional parameter.
    /// </summary>
    public enum PathType
    {
        CallingAssembly,
        Content,
        Executable,
        Localisation,
        Log,
        Logs,
        Plugin,
        Plugins,
        Scripts,
        Cache
    }

    /// <summary>
    /// The faults PathProvider.ValidatePath finds; Ok when there are none.
    /// </summary>
    [Flags]
    public enum PathValidationResults
    {
        Ok = 0,
        PathTooLong = 1,
        InvalidCharacters = 2,
        DoesNotExist = 4,
        WriteProtected = 8,
        ReadProtected = 16
    }
}
