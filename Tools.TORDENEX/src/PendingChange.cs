/*
 * Records the changes for one class path: its base class path, whether the class was added, and
 * the edited variables.
 */
using System.Collections.ObjectModel;

namespace Tools.TORDENEX;

public class PendingChange : ICloneable
{
    #region Public fields

    public string Path { get; set; } = "";
    public ObservableCollection<ChangedVariable> ChangedVariables { get; set; } = new ObservableCollection<ChangedVariable>();
    public string BaseClassPath { get; set; } = "";

    #endregion

    #region Public Properties

    public bool AddedClass { get; set; }

    /// <summary>
    /// Deep-copies the variables and points each copy's ParentPendingChange at the new object,
    /// since ChangedVariable.Clone leaves it null. The original's variables keep their old parent.
    /// </summary>
    public object Clone()
    {
        var newPendingChange = new PendingChange
        {
            Path = this.Path,
            AddedClass = this.AddedClass,
            BaseClassPath = this.BaseClassPath
        };

        foreach (ChangedVariable changedVariable in this.ChangedVariables)
        {
            ChangedVariable newChangedVariable = (ChangedVariable)changedVariable.Clone();
            newChangedVariable.ParentPendingChange = newPendingChange;
            newPendingChange.ChangedVariables.Add(newChangedVariable);
        }

        return newPendingChange;
    }
}
#endregion
