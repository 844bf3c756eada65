namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// Event args for Events passed from EventSource to the host app.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        /// <summary>
        /// Shared instance: setting Status or Instance on it changes it for every user of Empty.
        /// </summary>
        public static readonly new BaseEventArgs Empty = new();
        public Base? Instance;
        public BaseEventType Status { get; set; }

        public BaseEventArgs()
        {
        }

        public BaseEventArgs(BaseEventType status)
        {
            this.Status = status;
        }
    }
}
