namespace Tools.ModelExchanger.Plugins.Common.Script
{
    public enum InfoEventType
    {
        Unknown,
        Started,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Event args for the compile, load, instantiate and unload events of Info and GroupInfo.
    /// Data holds the loaded assembly or the created instance where there is one.
    /// </summary>
    public class InfoEventArgs : EventArgs
    {
        /// <summary>
        /// Shared instance: setting Status or Data on it changes it for every user of Empty.
        /// </summary>
        public static readonly new InfoEventArgs Empty = new();
        public object? Data { get; set; }
        public InfoEventType Status { get; set; }

        public InfoEventArgs()
        {
        }

        public InfoEventArgs(InfoEventType status)
        {
            this.Status = status;
        }

        public InfoEventArgs(object? data, InfoEventType status = InfoEventType.Unknown)
        {
            this.Data = data;
            this.Status = status;
        }
    }
}
