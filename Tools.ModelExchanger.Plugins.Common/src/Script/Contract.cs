using System.CommandLine;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// What a script tells about itself without being run; filled by Base.PopulateMetadata.
    /// </summary>
    public class Metadata
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
    }

    /// <summary>
    /// The stage a script instance is in.
    /// </summary>
    public enum State
    {
        Configuring,
        Cancelling
    }

    /// <summary>
    /// The command line options a script adds to or overrides in the host's command.
    /// </summary>
    public interface ICommandLine
    {
        IEnumerable<Option> Options { get; }
    }

    /// <summary>
    /// The status a script reports through BaseEventArgs.
    /// </summary>
    public enum BaseEventType
    {
        Unknown,
        Started,
        Succeeded,
        Failed,
        Cancelled
    }
}
