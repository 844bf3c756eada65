/*
 * Wraps one editable string, notes whether it contains an opening brace, and raises
 * PropertyChanged for Value.
 */
using System;
using System.ComponentModel;

namespace Tools.TORDENEX;

public class EditingRow : INotifyPropertyChanged, ICloneable
{
    private string _value;
    public string Value
    {
        get { return _value; }
        set
        {
            _value = value;

            // Recomputed on every set, before the notification. Null gives false, and "{a}" gives
            // true.
            ContainsBracket = _value != null && _value.Contains('{');

            OnPropertyChanged("Value");
        }
    }

    public bool ContainsBracket { get; set; }

    #region PropertyChangedStuff

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string property)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// The Value setter already derives ContainsBracket, so the second assignment only repeats the
    /// same result.
    /// </summary>
    public object Clone()
    {
        return new EditingRow
        {
            Value = this.Value,
            ContainsBracket = this.ContainsBracket,
        };
    }
    #endregion
}
