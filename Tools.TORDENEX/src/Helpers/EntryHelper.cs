using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assimp.ConfigParsing;
using varType = Assimp.ConfigParser.Type;

namespace Tools.TORDENEX.Helpers {
    /// <summary>
    /// Writes pending changes into a config patch: the classes along the path of a change, then its
    /// rows as values of the last class.
    /// </summary>
    public static class EntryHelper {
        /// <summary>
        /// Creates, or reuses, the class of the patch under cls named by the first segment of
        /// patchPath ("CfgA&gt;&gt;B" names CfgA), with the base class it has in the cache or was
        /// added with; a base the patch does not hold yet is declared in front of it. top moves to
        /// that class in the tree, and the addon that owns the class in the cache joins
        /// requiredAddons. The caller cuts the segment off patchPath.
        /// </summary>
        public static Entry SetupClassEntries(Entry patch, Entry cls, ref ConfigTreeViewItem top, ref string patchPath,
            ref List<string> requiredAddons)
        {
            var separator = patchPath.IndexOf(">>", StringComparison.Ordinal);
            var name = separator < 0 ? patchPath : patchPath.Substring(0, separator);
            ConfigItemHelper.IsIncludedSingleLayer(top, name, ref top);

            var baseName = top.configPointer != Entry.Zero
                ? top.configPointer.GetBaseClass()
                : top.BasePath?.Split(">>").Last() ?? "";

            var entry = cls.FindEntryNoInheritance(name);
            if (entry == Entry.Zero) {
                if (baseName.Length > 0 && cls.FindEntryNoInheritance(baseName) == Entry.Zero) {
                    cls.AddClass(baseName, "", true);
                }
                entry = cls.AddClass(name, baseName);
            } else if (baseName.Length > 0) {
                entry.SetBaseClass(baseName);
            }

            if (top.configPointer != Entry.Zero) {
                var owner = top.configPointer.GetOwnerName();
                if (owner.Length > 0) {
                    requiredAddons.Add(owner);
                }
            }

            return entry;
        }

        /// <summary>
        /// Writes the row into cls as a value of the row's type: "string" as text, "boolean" (or the
        /// "bool" of rows added in the program) as a boolean, "number" as a whole number (Int64 when
        /// too large for Int) or, with a '.', as a Double, "array" as an array. Array items take the
        /// types the cache gave them in ArrayTypes; items past those, and all items of rows made in
        /// the program (their ArrayTypes is empty), take the type their text reads as. A value that
        /// does not read as its type is written as what it reads as, at last as text.
        /// </summary>
        public static void FillEntryVariables(Entry cls, ClassEditorRow row)
        {
            if (row.Type == "array") {
                var index = 0;
                FillArray(cls.AddArray(row.Name), row.Value, NestTypes(row.ArrayTypes, ref index), false);
                return;
            }

            AddValue(cls, row.Name,
                ReadValue(row.Value, row.Type switch { "string" => varType.Text, "bool" or "boolean" => varType.Bool, _ => null }), false);
        }

        /// <summary>
        /// Rebuilds the nesting of the flat list that ConfigParser.ParseArrayWithItemTypes fills:
        /// Array opens a nested list and Unknown closes it. [Int, Array, Text, Unknown, Float] gives
        /// [Int, [Text], Float].
        /// </summary>
        private static List<object> NestTypes(List<varType> types, ref int index)
        {
            var level = new List<object>();
            while (index < types.Count) {
                var type = types[index++];
                if (type == varType.Unknown) {
                    break;
                }
                level.Add(type == varType.Array ? NestTypes(types, ref index) : type);
            }

            return level;
        }

        private static void FillArray(Entry array, string value, List<object> types, bool nested)
        {
            var items = SplitArrayValue(value);
            for (var i = 0; i < items.Count; i++) {
                var type = i < types.Count ? types[i] : null;
                if (items[i].StartsWith('{')) {
                    FillArray(array.AddArrayElementItem(), items[i], type as List<object> ?? new List<object>(), true);
                    continue;
                }

                AddValue(array, null, ReadValue(items[i], type as varType?), nested);
            }
        }

        /// <summary>
        /// Adds the value to cls as its member of that name or, with no name, as an item of the
        /// array cls (of a nested array when nested).
        /// </summary>
        private static void AddValue(Entry cls, string? name, object value, bool nested)
        {
            switch (value) {
                case int whole:
                    _ = name != null ? cls.AddIntValue(name, whole)
                        : nested ? cls.AddIntSubArrayElement(whole) : cls.AddIntArrayElement(whole);
                    break;
                case long large:
                    _ = name != null ? cls.AddInt64Value(name, large)
                        : nested ? cls.AddInt64SubArrayElement(large) : cls.AddInt64ArrayElement(large);
                    break;
                case float single:
                    _ = name != null ? cls.AddFloatValue(name, single)
                        : nested ? cls.AddFloatSubArrayElement(single) : cls.AddFloatArrayElement(single);
                    break;
                case double real:
                    _ = name != null ? cls.AddDoubleValue(name, real)
                        : nested ? cls.AddDoubleSubArrayElement(real) : cls.AddDoubleArrayElement(real);
                    break;
                case bool flag:
                    _ = name != null ? cls.AddBooleanValue(name, flag)
                        : nested ? cls.AddBooleanSubArrayElement(flag) : cls.AddBooleanArrayElement(flag);
                    break;
                case string text:
                    _ = name != null ? cls.AddTextValue(name, text)
                        : nested ? cls.AddTextSubArrayElement(text) : cls.AddTextArrayElement(text);
                    break;
            }
        }

        /// <summary>
        /// The items of "{a,{b,c},d}" as the grid shows arrays: "a", "{b,c}" and "d", each trimmed.
        /// Only commas outside nested braces separate items; "{}" and "{ }" have none.
        /// </summary>
        private static List<string> SplitArrayValue(string value)
        {
            var items = new List<string>();
            var inner = value.Trim();
            if (inner.StartsWith('{') && inner.EndsWith('}')) {
                inner = inner.Substring(1, inner.Length - 2);
            }
            if (inner.Trim().Length == 0) {
                return items;
            }

            var depth = 0;
            var start = 0;
            for (var i = 0; i < inner.Length; i++) {
                if (inner[i] == '{') {
                    depth++;
                } else if (inner[i] == '}') {
                    depth--;
                } else if (inner[i] == ',' && depth == 0) {
                    items.Add(inner.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(inner.Substring(start).Trim());

            return items;
        }

        /// <summary>
        /// The value as the given type when its text reads as that type, otherwise as the type its
        /// text reads as (StringHelper.DetermineValueType): a whole number as int, or long when too
        /// large; a number with a '.' as double; true or false as bool; anything else as the text.
        /// </summary>
        private static object ReadValue(string value, varType? type)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (type) {
                case varType.Text:
                    return value;
                case varType.Float when float.TryParse(value, NumberStyles.Float, culture, out var single):
                    return single;
                case varType.Double when double.TryParse(value, NumberStyles.Float, culture, out var real):
                    return real;
                case varType.Int when int.TryParse(value, NumberStyles.Integer, culture, out var whole):
                    return whole;
                case varType.Int64 when long.TryParse(value, NumberStyles.Integer, culture, out var large):
                    return large;
                case varType.Bool when bool.TryParse(value, out var flag):
                    return flag;
            }

            switch (StringHelper.DetermineValueType(value)) {
                case "number" when value.Contains('.'):
                    return double.Parse(value, NumberStyles.Float, culture);
                case "number":
                    var number = long.Parse(value, NumberStyles.Integer, culture);
                    return number is >= int.MinValue and <= int.MaxValue ? (object)(int)number : number;
                case "boolean":
                    return bool.Parse(value);
                default:
                    return value;
            }
        }
    }
}
