/*
 * Represents one edited variable with its current and original value, notifying bindings whenever
 * Value is assigned. It links back to its PendingChange through ParentPendingChange.
 */
using System.ComponentModel;

namespace Tools.TORDENEX;

public class ChangedVariable : INotifyPropertyChanged, ICloneable
{
    #region Public fields

    public string Name { get; set; } = "";

    private string _value;

    public string Value
    {
        get { return _value; }
        set
        {
            _value = value;
            // Raised on every assignment, even when the new value equals the old one.
            OnPropertyChanged("Value");
        }
    }

    public string OriginalValue { get; set; } = "";

    public PendingChange ParentPendingChange { get; set; }//store the parent

    #endregion

    #region PropertyChangedStuff

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string property)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// Copies only the three strings, so ParentPendingChange stays null; PendingChange.Clone sets
    /// it afterwards.
    /// </summary>
    public object Clone()
    {
        return new ChangedVariable
        {
            Name = this.Name,
            Value = this.Value,
            OriginalValue = this.OriginalValue,
        };
    }
    #endregion
}
