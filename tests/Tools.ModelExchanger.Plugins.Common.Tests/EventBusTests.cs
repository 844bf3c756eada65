/*
 * Exercises the process-wide EventBus.Instance: actions raised through a tree of setting elements,
 * plugin actions that MEXHelper calls, and removing an action for one plugin. Because the bus is
 * shared, each test uses its own plugin and action names ("bus-tree", "bus-helper", "bus-one" and
 * so on) so that registrations from other tests do not meet.
 */
using Tools.ModelExchanger.Plugins.Common.Extensions;
using Xunit;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class EventBusTests
{
    [Fact]
    public void EventRaised_RunsTheActionsOfTheElementAndItsParents()
    {
        var plugin = new PluginInfo { Name = "bus-tree" };
        var parent = Element("parent", plugin, "parent-action");
        var child = Element("child", plugin, "child-action");
        child.Parent = parent;
        // Both elements are subscribed, and child.Parent is set, so that raising an event on the
        // child can also reach the parent's Click actions.
        EventBus.Instance.SubscribeEvents(parent);
        EventBus.Instance.SubscribeEvents(child);
        var calls = new List<string>();
        foreach (var action in new[] { "child-action", "parent-action" })
        {
            EventBus.Instance.RegisterControlAction(action, (element, parameters) =>
            {
                calls.Add($"{action}:{element?.Name}:{parameters?["Value"]}");
                return true;
            }, "bus-tree");
        }

        // The expected order is child first, then parent, and each action gets its own element and
        // the action's "Value" property, "1".
        EventBus.Instance.EventRaised(child, "Click");

        Assert.Equal(new[] { "child-action:child:1", "parent-action:parent:1" }, calls);
    }

    [Fact]
    public void MEXHelper_SendsItsParametersToTheRegisteredActions()
    {
        Parameters? received = null;
        var statuses = new List<string?>();
        // MEXHelper reaches plugin actions named after the call: the percentage is passed as the
        // string "PercentDone", and SetStatus with Running goes to "SetStatusRunning" along with
        // the plugin name.
        EventBus.Instance.RegisterPluginAction("SetRunPercentage", "bus-helper", (_, parameters) => { received = parameters; return true; });
        EventBus.Instance.RegisterPluginAction("SetStatusRunning", "bus-helper", (name, _) => { statuses.Add(name); return true; });

        MEXHelper.SetRunPercentage(40, "bus-helper");
        MEXHelper.SetStatus(PluginStatus.Running, "bus-helper");

        Assert.Equal("40", received?["PercentDone"]);
        Assert.Equal(new[] { "bus-helper" }, statuses);
        // With no host listening, a question is left unanswered.
        Assert.Equal(-1, MEXHelper.AskQuestion("title", "question?", "Yes,No", 0, 1));
    }

    [Fact]
    public void UnRegisterControlAction_RemovesOnlyThatPluginsAction()
    {
        // Two plugins register the same action name, and only bus-two's is then removed.
        EventBus.Instance.RegisterControlAction("bus-shared", (_, _) => true, "bus-one");
        EventBus.Instance.RegisterControlAction("bus-shared", (_, _) => true, "bus-two");

        EventBus.Instance.UnRegisterControlAction("bus-shared", "bus-two");
        // A name that was never registered is left alone.
        EventBus.Instance.UnRegisterControlAction("bus-never", "bus-one");

        // DoControlAction returns the action's own result, true, for bus-one, and false for
        // bus-two, whose action is gone.
        Assert.True(EventBus.Instance.DoControlAction("bus-shared", null, null, "bus-one"));
        Assert.False(EventBus.Instance.DoControlAction("bus-shared", null, null, "bus-two"));
    }

    /// <summary>
    /// A setting element whose Click event runs a single named action with the property Value =
    /// "1".
    /// </summary>
    private static SettingElement Element(string name, PluginInfo plugin, string action) => new()
    {
        Name = name,
        PluginDetails = plugin,
        Events = new Dictionary<string, SettingEvent>
        {
            ["Click"] = new() { Actions = new SettingActionCollection { new() { Name = action, Properties = new Parameters { ["Value"] = "1" } } } }
        }
    };
}
