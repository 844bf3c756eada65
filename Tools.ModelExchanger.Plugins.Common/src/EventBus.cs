/*
 * Routes named actions between plugins through one shared instance, reached by Get or Instance.
 * Control actions are keyed by action and plugin name, and plugin actions by a "plugin||action"
 * string. Element event subscriptions are keyed by element, event and plugin name. EventRaised
 * looks up an element's subscribed actions, runs each through DoControlAction, and then repeats
 * for the parent elements. Registrations and subscriptions must exist before the events they serve
 * are raised.
 */
namespace Tools.ModelExchanger.Plugins.Common;

using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.Extensions;

public class EventBus
{
    /// <summary>
    /// Maps (element name, event name, plugin name) to the ordered actions that EventRaised runs
    /// for that event.
    /// </summary>
    private readonly Dictionary<Tuple<string, string, string>, SettingActionCollection>?
        _elementActions = new();

    private readonly Dictionary<Tuple<string, string>, ControlActionDelegate>? _controlActions = new();
    private readonly Dictionary<string, PluginActionDelegate>? _pluginActions = new();
    private readonly HashSet<string>? _eventNames = new();


    /// <summary>
    /// Private, so the lazily created instance below is the only one.
    /// </summary>
    private EventBus()
    {
    }

    public static EventBus Get()
    {
        return Instance;
    }


    public static EventBus Instance => instance.Value;

    public void UnRegisterControlAction(string actionName, string pluginName="")
    {
        Log.Debug(Properties.Resources.LoggerName, $"Unregistering control action {actionName} for plugin {pluginName}.");
        // Matches on action and plugin name; a pair that was never registered removes nothing.
        var key = new Tuple<string, string>(actionName, pluginName);
        _controlActions?.Remove(key); 
    }

    public void RegisterControlAction(string actionName, ControlActionDelegate? action, string pluginName="")
    {
        Log.Debug(Properties.Resources.LoggerName, $"Registering control action {actionName} delegate {action} for plugin {pluginName}.");
        var tuple = new Tuple<string, string>(actionName, pluginName);
        // The first delegate registered for a pair wins, and later registrations for the same
        // action and plugin are ignored.
        if (!_controlActions.ContainsKey(tuple))
            _controlActions?.Add(new Tuple<string, string>(actionName, pluginName), action);
    }

    public void RegisterPluginAction(string name, string pluginName, PluginActionDelegate? action)
    {
        Log.Debug(Properties.Resources.LoggerName, $"Registering plugin action {name} delegate {action}.");
        // Dictionary.Add throws if the same plugin and name are registered twice.
        _pluginActions?.Add(pluginName+"||"+name, action);
    }

    public void AddEventHandler(string name)
    {
        Log.Debug(Properties.Resources.LoggerName, "Adding event handler "+name+".");
        // Only records the name; the set drops duplicates.
        _eventNames?.Add(name);
    }

    public void SubscribeEvents(SettingElement element)
    {
        Log.Debug(Properties.Resources.LoggerName, "Subscribing events for element "+element?.Name+".");
        if (element is { Events: not null, PluginDetails: not null })
        {
            foreach (var eventEntry in element.Events)
            {
                Log.Debug(Properties.Resources.LoggerName, $"Subscribing events for element {element.Name}, event key {eventEntry.Key} event {eventEntry.Value}.");
                // Indexer assignment replaces any earlier subscription for the same element, event
                // and plugin, and events without actions are skipped.
                if (eventEntry.Value.Actions is not null)
                    _elementActions?[new Tuple<string, string, string>(element.Name, eventEntry.Key, element.PluginDetails.Name)] = eventEntry.Value.Actions;
            }
        }
    }

    public bool DoControlAction(string? actionName, SettingElement? element, Parameters? parameters, string pluginName="")
    {
        Log.Debug(Properties.Resources.LoggerName, $"Doing control action {actionName} for element {element?.Name} plugin {pluginName}.");
        if (_controlActions.TryGetValue(new Tuple<string, string>(actionName, pluginName), out var controlAction))
        {
            return controlAction.Invoke(element, parameters);
        }
        // When the exact pair is missing and the plugin name is non-empty, it falls back to the
        // action registered with an empty plugin name: ("Save","P") runs ("Save","") if only that
        // exists. No match returns false.
        return !string.IsNullOrEmpty(pluginName) && 
               _controlActions.TryGetValue(new Tuple<string, string>(actionName, ""), out controlAction) && 
               controlAction.Invoke(element, parameters);
    }

    public bool DoPluginAction(string? actionName, string? pluginName, Parameters? parameters)
    {
        Log.Debug(Properties.Resources.LoggerName, $"Doing plugin action {actionName} for plugin {pluginName}.");
        var pluginKey = pluginName + "||" + actionName;
        var hostKey = "Model Exchanger||" + actionName;
        var result = false;
        // Only keys that split into three or more parts take part here; "P||x||Run" matches plugin
        // P and action Run.
        foreach(var key in _pluginActions.Keys)
        {
            var elements = key.Split("||");
            if (elements.Length <= 2) continue;
            if (elements[0] != pluginName) continue;
            if (elements[2] != actionName) continue;
            var pluginAction = _pluginActions[key];
            if (pluginAction != null) result |= pluginAction.Invoke(pluginName, parameters);
        }

        // Next come the host's "Model Exchanger" action and then the plugin's own. Every match
        // runs, and the result is true if any of them returned true.
        if (_pluginActions.ContainsKey(hostKey))
        {
            var pluginAction = _pluginActions[hostKey];
            if (pluginAction != null) result |= pluginAction.Invoke(pluginName, parameters);
        }
        if (_pluginActions.ContainsKey(pluginKey))
        {
            var pluginAction = _pluginActions[pluginKey];
            if (pluginAction != null) result |= pluginAction.Invoke(pluginName, parameters);
        }
        return result;
    }

    public void EventRaised(SettingElement? element, string eventName)
    {
        Log.Debug(Properties.Resources.LoggerName, $"Event {eventName} raised for element {element?.Name}.");
        if (element is { PluginDetails: not null })
        {
            var tuple = new Tuple<string, string, string>(element.Name, eventName, element.PluginDetails.Name);

            // Actions run in order, and the chain stops at the first one that returns false,
            // including an action name with no match.
            if (_elementActions.ContainsKey(tuple))
            {
                var settingActions = _elementActions[tuple];
                if (settingActions != null)
                    foreach (var setting in settingActions)
                        if (!DoControlAction(setting?.Name, element, setting.Properties, element.PluginDetails.Name)) break;
            }
            // The event then bubbles to the parent, keyed by the parent's own name and plugin.
            // Bubbling ends at an element with no PluginDetails or no parent.
            if (element.Parent is { })
            {
                EventRaised(element.Parent, eventName);
            }
        }
    }

    public delegate bool ControlActionDelegate(SettingElement? currentElement, Parameters? parameters);

    public delegate bool PluginActionDelegate(string? PluginName, Parameters? parameters);

    /// <summary>
    /// The true flag makes concurrent first reads of Instance create a single EventBus.
    /// </summary>
    private static readonly Lazy<EventBus> instance =
        new(() => new EventBus(), true);
}
