/*
 * These tests check the rules of the WPF-free helpers that the window relies on. They cover the
 * bounded browsing history, and tree copies that keep links back to their master nodes while
 * owning their own children and rows. They also cover the sorted insert index, the post-order
 * flattening, and how lookups wait on a collection's semaphore. The last tests follow a new
 * class's base path through the parsed cache and deep-copy a pending change.
 */
using Assimp.ConfigParsing;
using Tools.TORDENEX.Helpers;
using Xunit;

namespace Tools.TORDENEX.Tests;

/// <summary>
/// Rules of the WPF-free classes that browsing history, tree filtering, adding a class and export
/// rest on.
/// </summary>
public class WpfFreeRulesTests
{
    [Fact]
    public void HistoryKeepsTheNewestEntriesAndCutsAfterAnIndex()
    {
        // With a capacity of 3, a fourth Enqueue drops the oldest item, "a".
        var history = new ListQueueHybrid<string>(3);
        foreach (var path in new[] { "a", "b", "c", "d" })
        {
            history.Enqueue(path);
        }
        Assert.Equal(new[] { "b", "c", "d" }, history);

        // RemoveAfterIndex(i) keeps items 0 through i, so an index of -1 empties the history.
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

        // Clone copies the whole subtree. Each copied node's Parent points into the copy, and its
        // MasterCTVI points at the node it was copied from.
        var copy = (ConfigTreeViewItem)root.Clone();
        var copyOfA = copy.Items[0];
        Assert.Same(copy, copyOfA.Parent);
        Assert.Same(copyOfA, copyOfA.Items[0].Parent);
        Assert.Same(a, copyOfA.MasterCTVI);

        // Filtering removes nodes from the copy only; expanding a copy expands its master.
        copyOfA.Items.Clear();
        // Clearing the copy's children leaves the master's child in place, but IsExpanded set on
        // the copy is passed on to its master.
        copyOfA.IsExpanded = true;
        Assert.Single(a.Items);
        Assert.True(a.IsExpanded);
    }

    [Fact]
    public void FilteredTreeCopyKeepsTheRowsWhole()
    {
        var master = new ConfigTreeViewItem { Name = "CfgA", Path = "configFile >> CfgA" };
        master.ClassVariables.Add(new ClassEditorRow
            { Name = "x", Value = "2", OriginalValue = "1", Type = "number", Level = "0", OriginalLevel = "1", Edited = true });

        // An added class based on an edited class reads the row's value from before the edit.
        var row = ((ConfigTreeViewItem)master.Clone()).ClassVariables.Single();
        Assert.Equal(("x", "2", "1", "number", "0", "1", true),
            (row.Name, row.Value, row.OriginalValue, row.Type, row.Level, row.OriginalLevel, row.Edited));
    }

    [Theory]
    [InlineData("CfgB", 1)]
    [InlineData("Cfg", 0)]
    [InlineData("CfgZ", 3)]
    [InlineData("CfgC", 1)]
    public void ClassTakenBackIntoTheFilteredTreeGoesToItsSortedPlace(string name, int expected)
    {
        var items = new ObservableCollectionEx<ConfigTreeViewItem>();
        foreach (var sibling in new[] { "CfgA", "CfgC", "CfgD" })
        {
            items.Add(new ConfigTreeViewItem { Name = sibling });
        }

        // The index is where the name fits among the sorted siblings CfgA, CfgC and CfgD. "Cfg"
        // sorts first (0), "CfgB" goes between CfgA and CfgC (1), and "CfgZ" goes last (3). A name
        // already present, like CfgC, gives its own index.
        Assert.Equal(expected, items.FindIndexOfConfigTreeViewItem(name));
    }

    [Fact]
    public void ClonedCollectionOwnsItsItems()
    {
        var items = new ObservableCollectionEx<string> { "a" };
        // The clone has its own backing list, so adding to it leaves the source unchanged.
        var clone = (ObservableCollectionEx<string>)items.Clone();
        clone.Add("b");
        Assert.Equal(new[] { "a" }, items);
        Assert.Equal(new[] { "a", "b" }, clone);
    }

    [Fact]
    public void FlattenYieldsEachNodeOnceAfterItsChildren()
    {
        var a = new ConfigTreeViewItem { Name = "A" };
        a.Items.Add(new ConfigTreeViewItem { Name = "B" });
        var roots = new[] { a, new ConfigTreeViewItem { Name = "C" } };
        // Flatten is post-order: a node's children come before it, and the roots keep their given
        // order.
        Assert.Equal(new[] { "B", "A", "C" }, roots.Flatten(x => x.Items).Select(x => x.Name));
    }

    [Fact]
    public async Task LookupsWaitWhileTheItemsAreLocked()
    {
        var root = new ConfigTreeViewItem { Name = "configFile" };
        var a = new ConfigTreeViewItem { Name = "CfgA", Parent = root };
        root.Items.Add(a);

        // The test holds the only slot of the semaphore, so both lookups must block.
        root.Items.semaphore.Wait();
        var lookup = Task.Run(() =>
        {
            var found = true;
            var last = root;
            ConfigItemHelper.IsIncluded(root, new[] { "configFile", "CfgA" }, 1, ref found, ref last);
            var single = root;
            ConfigItemHelper.IsIncludedSingleLayer(root, "cfga", ref single);
            return (last, single);
        });
        // If the lookup had not been waiting on the semaphore, it would have finished before the
        // 200 ms delay.
        Assert.NotSame(lookup, await Task.WhenAny(lookup, Task.Delay(200)));
        root.Items.semaphore.Release();
        // IsIncludedSingleLayer finds CfgA from "cfga", so the match ignores case.
        Assert.Equal((a, a), await lookup);
        // A count of 1 shows that the lookups released every slot they took.
        Assert.Equal(1, root.Items.semaphore.CurrentCount);
    }

    [Theory]
    [InlineData("configFile>>CfgA>>B", "B")]
    [InlineData("configFile>>cfga>>b", "B")]
    [InlineData("configFile>>Derived>>Inner", "Inner")]
    [InlineData("configFile>>Missing>>B", null)]
    [InlineData("configFile>>CfgA>>Missing", null)]
    public void BasePathOfANewClassIsFollowedThroughTheCache(string basePath, string? expected)
    {
        using var config = new ConfigText();
        var root = config.Parse("class Base { class Inner {}; }; class Derived: Base {}; class CfgA { class B {}; };");

        // As AddNewClass looks up the base: the root's name is left out.
        var found = Entry.Zero;
        // The search starts at index 1, which skips the root name. "Derived>>Inner" finds Inner
        // because Derived inherits from Base, so inherited classes are followed. Letter case is
        // ignored, and a missing step leaves found at Entry.Zero.
        ConfigItemHelper.FindBasePointer(root, basePath.Split(">>"), 1, ref found);
        Assert.Equal(expected, found == Entry.Zero ? null : found.GetName());
    }

    [Fact]
    public void CopiedChangeOwnsItsOwnVariables()
    {
        var change = new PendingChange { Path = "configFile >> CfgA", AddedClass = true, BaseClassPath = "configFile>>Base" };
        change.ChangedVariables.Add(new ChangedVariable { Name = "x", Value = "1", OriginalValue = "0", ParentPendingChange = change });

        // Clone copies each ChangedVariable, so editing or clearing the copy's list leaves the
        // source change untouched.
        var copy = (PendingChange)change.Clone();
        copy.ChangedVariables[0].Value = "2";
        copy.ChangedVariables.Clear();

        Assert.Equal("1", change.ChangedVariables.Single().Value);
        var again = (PendingChange)change.Clone();
        // Each copied variable's ParentPendingChange points at the new change, not at the one it
        // was cloned from.
        Assert.Same(again, again.ChangedVariables[0].ParentPendingChange);
        Assert.Equal(("configFile >> CfgA", true, "configFile>>Base"), (again.Path, again.AddedClass, again.BaseClassPath));
        // A pending change's value edited in the list reaches its bound cell.
        Assert.IsAssignableFrom<System.ComponentModel.INotifyPropertyChanged>(again.ChangedVariables[0]);
    }
}
