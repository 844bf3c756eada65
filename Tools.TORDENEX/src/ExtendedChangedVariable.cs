/*
 * Groups a variable's name, value and level with its class node and path, plus a list of further
 * class nodes.
 */
namespace Tools.TORDENEX;
#region ExtendedChangedVariable class

public class ExtendedChangedVariable
{
    public string variableName { get; set; } = "";
    public string variableValue { get; set; } = "";
    public ConfigTreeViewItem changedClass;
    public string classPath = "";
    public string level { get; set; } = "";
    public List<ConfigTreeViewItem> updatedClasses = new List<ConfigTreeViewItem>();
}

#endregion
