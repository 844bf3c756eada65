using System.CommandLine.Invocation;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// Base class for what both executors and the controller have as similar members.
    /// </summary>
    public abstract class Base : IDisposable
    {
        /// <summary>
        /// Fields are public so executors and the controller can read and set them directly.
        /// </summary>
        public State _state;
        public SettingElement? _uiRoot;
        public List<ExternalProcess>? _processes;
        public Metadata? _metadata;
        /// <summary>
        /// Contains the command line overrides and extras.
        /// <see cref="CommandLine"/>
        /// </summary>
        public abstract ICommandLine CommandLine { get; set; }

        /// <summary>
        /// Name used to identify this instance on-screen and in logs.
        /// </summary>
        public abstract string LogName { get; }

        /// <summary>
        /// Called so the controller can get the metadata of the request, retrieved from the plugin without executing it.
        /// </summary>
        /// <param name="scriptMetadata"></param>
        public abstract void PopulateMetadata(Metadata scriptMetadata);

        /// <summary>
        /// Do any and all intial steps, including loading settings and setting up objects that will be used later.
        /// </summary>
        /// <remarks>
        /// It will be called from the controller app after this instance has been instantiated.
        /// It will be specifically noted withthe <see cref="State.Configuring"/> state.
        /// This is not being done in the constructor due the fact that the instance is being used for metadata requests only.
        /// Those requests do not require all of the setup being done here.
        /// </remarks>
        public abstract void InitialSetup();

        /// <summary>
        /// Run the plugin/script.
        /// </summary>
        /// <returns>Async <see cref="Task"/></returns>
        public abstract Task Run();

        /// <summary>
        /// Run the script wrapped internally.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public abstract Task<bool> RunCLI(InvocationContext context);

        /// <summary>
        /// Event to send <see cref="BaseEventArgs"/> to wrapper app for status updates.
        /// </summary>
        public event EventHandler<BaseEventArgs>? OnRunEvent;

        /// <summary>
        /// Called from <see cref="Base.Run"/> to send ane event via <see cref="BaseEventArgs"/> to anyone subscribed to <see cref="Base.OnRunEvent"/>.
        /// </summary>
        /// <param name="e"></param>
        protected void RaiseRunEvent(BaseEventArgs e)
        {
            // Invoked on the caller's thread; with no subscribers nothing happens.
            OnRunEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Basic Cancel implementation.
        /// </summary>
        public void Cancel()
        {
            Task.Run(async () =>
            {
                // The state is set before any process is cancelled, so it reads Cancelling even
                // while processes are still being stopped.
                _state = State.Cancelling;
                if (_processes != null)
                {
                    // Processes are cancelled one after another; the list must not be changed
                    // while this loop runs.
                    foreach (var proc in _processes)
                    {
                        await proc.Cancel();
                    }
                }
            });
        }

        // IDispose methods
        #region IDispose-Methods

        public abstract void Dispose();
        #endregion
    }
}
