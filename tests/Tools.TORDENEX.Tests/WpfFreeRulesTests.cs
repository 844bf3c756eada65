using Xunit;

namespace Tools.TORDENEX.Tests;

/// <summary>
/// Rules of the WPF-free classes that browsing history, tree filtering and export rest on.
/// </summary>
public class WpfFreeRulesTests
{
    [Fact]
    public void HistoryKeepsTheNewestEntriesAndCutsAfterAnIndex()
    {
        var history = new ListQueueHybrid<string>(3);
        foreach (var path in new[] { "a", "b", "c", "d" })
        {
            history.Enqueue(path);
        }
        Assert.Equal(new[] { "b", "c", "d" }, history);

        history.RemoveAfterIndex(0);
        Assert.Equal(new[] { "b" }, history);
        history.RemoveAfterIndex(-1);
        Assert.Empty(history);
    }

    [Fact]
    public void FilteredTreeCopyLeavesTheMasterTreeWholeAndExpandsIt()
    {
        var root = new ConfigTreeViewItem { Name = "configFile", Path = "configFile" };
        var a = new ConfigTreeViewItem { Name = "CfgA", Path = "configFile >> CfgA", Parent = root };
        a.Items.Add(new ConfigTreeViewItem { Name = "B", Path = "configFile >> CfgA >> B", Parent = a });
        root.Items.Add(a);

        var copy = (ConfigTreeViewItem)root.Clone();
        var copyOfA = copy.Items[0];
        Assert.Same(copy, copyOfA.Parent);
        Assert.Same(copyOfA, copyOfA.Items[0].Parent);
        Assert.Same(a, copyOfA.MasterCTVI);

        // Filtering removes nodes from the copy only; expanding a copy expands its master.
        copyOfA.Items.Clear();
        copyOfA.IsExpanded = true;
        Assert.Single(a.Items);
        Assert.True(a.IsExpanded);
    }

    [Fact]
    public void CopiedChangeOwnsItsOwnVariables()
    {
        var change = new PendingChange { Path = "configFile >> CfgA", AddedClass = true, BaseClassPath = "configFile>>Base" };
        change.ChangedVariables.Add(new ChangedVariable { Name = "x", Value = "1", OriginalValue = "0", ParentPendingChange = change });

        var copy = (PendingChange)change.Clone();
        copy.ChangedVariables[0].Value = "2";
        copy.ChangedVariables.Clear();

        Assert.Equal("1", change.ChangedVariables.Single().Value);
        var again = (PendingChange)change.Clone();
        Assert.Same(again, again.ChangedVariables[0].ParentPendingChange);
        Assert.Equal(("configFile >> CfgA", true, "configFile>>Base"), (again.Path, again.AddedClass, again.BaseClassPath));
    }
}
