using System.Text.Json;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common.Json
{
    public static class JsonElementExtensions
    {
        /// <summary>
        /// Returns the named property of a JSON object, or null when the element is no object or
        /// has no such property; a missing mandatory property is logged as an error naming the file.
        /// </summary>
        public static JsonElement? SafeReadJsonProperty(this JsonElement element, string propertyName, string jsonFileName, bool isMandatory = true)
        {
            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out var property))
            {
                return property;
            }

            if (isMandatory)
            {
                Log.Error(Resources.LoggerName, $"Property '{propertyName}' is missing in '{jsonFileName}'.");
            }

            return null;
        }
    }
}
