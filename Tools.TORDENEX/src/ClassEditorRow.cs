/*
 * Holds one row of the class editor: a variable's name, value, type and level with their
 * originals, plus edited, visible and added flags and a list of array types. Of these members,
 * only Edited and Visible raise PropertyChanged; the rest change without notifying bindings.
 */
using System.ComponentModel;

namespace Tools.TORDENEX;

public class ClassEditorRow : INotifyPropertyChanged, ICloneable
{
    #region Public fields

    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public string OriginalValue { get; set; } = "";
    public string Type { get; set; } = "";
    public string Level { get; set; } = "";
    public string OriginalLevel { get; set; } = "";
    public bool _visible = true; // This variable is never set in-and-of itself - do not use it
    #endregion

    #region Variables

    private bool _edited;

    private bool _isLevel0
    {
        get
        {
            // True only for the exact string "0"; an empty or padded level counts as not level 0.
            return (Level == "0");
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// A plain field, so setting it raises no PropertyChanged.
    /// </summary>
    public bool IsAdded = false;

    public bool Edited
    {
        get { return _edited; }
        set
        {
            _edited = value;
            OnPropertyChanged("Edited");
        }
    }

    public bool IsLevel0
    {
        get { return _isLevel0; }
    }

    public bool Visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            OnPropertyChanged("Visible");
        }
    }

    public string ToEdit { get; set; }

    #endregion
    #region PropertyChangedStuff

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string property)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// Field-by-field copy. ArrayTypes is assigned by reference, so the clone and the original
    /// share one list, and adding to either shows in both.
    /// </summary>
    public object Clone()
    {
        return new ClassEditorRow
        {
            Name = this.Name,
            Value = this.Value,
            OriginalValue = this.OriginalValue,
            Type = this.Type,
            Edited = this.Edited,
            Visible = this.Visible,
            Level = this.Level,
            IsAdded = this.IsAdded,
            OriginalLevel = this.OriginalLevel,
            ToEdit = this.ToEdit,
            ArrayTypes = this.ArrayTypes,
        };
    }

    public List<Assimp.ConfigParser.Type> ArrayTypes { get; set; } = new List<Assimp.ConfigParser.Type>();
    #endregion
}
