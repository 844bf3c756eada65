namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// The status a plugin reports to the host through MEXHelper.SetStatus.
    /// </summary>
    public enum PluginStatus
    {
        Stopped,
        Running,
        Completed,
        Failed
    }
}
