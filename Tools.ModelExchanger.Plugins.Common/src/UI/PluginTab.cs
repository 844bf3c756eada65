/*
 * Defines the abstract base for a plugin tab, with display properties, priority and a run status.
 * Equality and hashing depend only on Name. The boolean status flags are computed from Status, so
 * a subclass that changes its status must raise PropertyChanged for those flag names as well as
 * for Status.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Panel = System.Windows.Controls.Panel;

namespace Tools.ModelExchanger.Plugins.Common.UI
{
    public abstract class PluginTab : INotifyPropertyChanged, IEquatable<PluginTab>
    {
        public enum StatusCode
        {
            Stopped,
            Running,
            CompletedOk,
            CompletedWarnings,
            Failed
        }

        public abstract string DisplayName { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string PluginIconPath { get; }
        public abstract Panel RootElement { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The default does nothing and completes at once; subclasses override it to build their
        /// interface.
        /// </summary>
        public virtual async Task ShowGui()
        {
            await Task.FromResult(0).ConfigureAwait(false);
        }

        public virtual int Priority => 0;

        /// <summary>
        /// Compares names case-sensitively; comparing a non-null tab to null is false unless this
        /// tab's Name is also null.
        /// </summary>
        public bool Equals(PluginTab? other)
        {
            return other?.Name == Name;
        }

        public override bool Equals(object? obj)
        {
            if (obj is not PluginTab)
            {
                return false;
            }

            return Equals((PluginTab)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same Name as Equals, so tabs that compare equal also hash alike.
            return Name.GetHashCode(StringComparison.InvariantCulture);
        }

        public virtual StatusCode Status => StatusCode.Stopped;

        public bool IsRunning => Status == StatusCode.Running;

        public bool IsFailed => Status == StatusCode.Failed;

        public bool IsCompletedOK => Status == StatusCode.CompletedOk;

        public bool IsCompletedWarnings => Status == StatusCode.CompletedWarnings;
    }
}
