namespace Tools.ModelExchanger.Plugins.Common.Extensions
{
    /// <summary>
    /// Named string values handed between plugins, the host and the event bus, for example the
    /// "Title" and "Message" of a message box or the properties of a setting action.
    /// </summary>
    public class Parameters : Dictionary<string, string>
    {
    }
}
