using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System;
using Assimp.ConfigParsing;

namespace Tools.TORDENEX.Helpers {
    /// <summary>
    /// Walks the ConfigTreeViewItem tree and the Entry chain along class paths, one path segment
    /// per level.
    /// </summary>
    public static class ConfigItemHelper {
        // Recursive
        /// <summary>
        /// Checks if a ConfigTreeViewItem is included in a config path.
        /// </summary>
        /// <param name="ctvi">ConfigTreeViewItem to check path with</param>
        /// <param name="classes">Contains the config path entries</param>
        /// <param name="level">Level of the object being checked</param>
        /// <param name="isIncluded">True if it is included in the path</param>
        /// <param name="lastFoundItem">Last ConfigTreeViewItem found along the path</param>
        public static void IsIncluded(ConfigTreeViewItem ctvi, string[] classes, int level, ref bool isIncluded, ref ConfigTreeViewItem lastFoundItem)
        {
            if (!isIncluded) // Checks if inclusion complete
                return;

            // Past the last segment means every segment matched. isIncluded stays true and
            // lastFoundItem holds the deepest match.
            if (level > classes.Length - 1)  // Included
                return;

            ctvi.Items.semaphore.Wait();
            try {
                foreach (ConfigTreeViewItem subCtvi in ctvi.Items) {
                    // Case-insensitive with invariant culture. The first matching child wins, so
                    // duplicate names resolve to the earliest one.
                    if (subCtvi.Name.Equals(classes[level], System.StringComparison.InvariantCultureIgnoreCase)) { // Found
                        lastFoundItem = subCtvi;
                        IsIncluded(subCtvi, classes, ++level, ref isIncluded, ref lastFoundItem);
                        return;
                    }
                }
            } finally {
                ctvi.Items.semaphore.Release();
            }
            // On a miss, lastFoundItem is the parent where matching stopped. For example, a path
            // A>>B>>C against a tree with only A>>B leaves it at B with isIncluded false.
            isIncluded = false;
            lastFoundItem = ctvi;
        }

        // Iterative
        /// <summary>
        /// Checks if a ConfigTreeViewItem has a direct child with the given name.
        /// </summary>
        /// <param name="ctvi">ConfigTreeViewItem to check path with</param>
        /// <param name="name">Name of the child to look for</param>
        /// <param name="foundItem">Receives the child found</param>
        public static void IsIncludedSingleLayer(ConfigTreeViewItem ctvi, string name, ref ConfigTreeViewItem foundItem)
        {
            // An empty name does no lookup and leaves foundItem unchanged.
            if (name.Length > 0) {
                ctvi.Items.semaphore.Wait();
                try {
                    foreach (ConfigTreeViewItem subCtvi in ctvi.Items) {
                        if (subCtvi.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)) {
                            foundItem = subCtvi;
                            return;
                        }
                    }
                } finally {
                    ctvi.Items.semaphore.Release();
                }
            }
        }

        public static void FindEntrySingleLayer(Entry entry, string name, ref Entry foundEntry)
        {
            // An empty name leaves foundEntry unchanged.
            if (name.Length > 0) {
                foundEntry = entry.FindEntry(name);
            }
        }

        // Recursive
        /// <summary>
        /// Follows the config path entries in their order
        /// </summary>
        /// <param name="parentEntry">Entry to start at most of the time it is configFile and configClass</param>
        /// <param name="classes">Contains the config path entries</param>
        /// <param name="level">Level of the entry being looked up</param>
        /// <param name="foundEntry">Receives the last entry found</param>
        public static void FindBasePointer(Entry parentEntry, string[] classes, int level, ref Entry foundEntry)
        {
            // Requires level < classes.Length on the first call. The recursion checks this itself
            // for deeper levels.
            FindEntrySingleLayer(parentEntry, classes[level], ref foundEntry);

            // Descends only while each lookup gives a non-zero entry.
            if (foundEntry != IntPtr.Zero) {
                if (++level < classes.Count()) {
                    FindBasePointer(foundEntry, classes, level, ref foundEntry);
                }
            }
        }

        public static ConfigTreeViewItem GetBaseItem(ConfigTreeViewItem ctvi)
        {
            ConfigTreeViewItem result = new();
            Entry parentEntry = IntPtr.Zero;
            // The cached base pointer wins, then FindBase on the own entry. If both are zero, the
            // BasePath text is used instead.
            if (ctvi.baseConfigPointer != IntPtr.Zero) { // If the base pointer exists use it
                parentEntry = ctvi.baseConfigPointer;
            } else if (ctvi.configPointer != IntPtr.Zero) {
                parentEntry = ctvi.configPointer.FindBase();
            }

            string parentName = parentEntry.GetName();

            // With no base at all, an empty new item is returned rather than null.
            if (parentName.Length < 1 && ctvi.BasePath == null) {
                return result;
            }

            // The text form drops spaces and quotes and splits on ">>". For example, "CfgVehicles"
            // >> "Car" becomes ["CfgVehicles", "Car"].
            string[] parentNameSplit = parentEntry == IntPtr.Zero
                ? ctvi.BasePath.Replace(" ", "").Replace("\"","").Split(">>")
                : StringHelper.CreateClassesList(parentEntry, parentName);

            bool isIncluded = true;

            // Go to top config
            while (ctvi.Parent != null) {
                ctvi = ctvi.Parent;
            }

            // A miss on the first segment leaves result as the root item, not the empty item.
            IsIncluded(ctvi, parentNameSplit, 0, ref isIncluded, ref result);

            return result;
        }

        public static List<ConfigTreeViewItem> GetAllItemsInPath(ConfigTreeViewItem ctvi)
        {
            List<ConfigTreeViewItem> result = new(){ ctvi };

            while (ctvi.Parent != null) {
                ctvi = ctvi.Parent;
                result.Add(ctvi);
            }
            // The root is dropped, so Root>A>B with ctvi = B gives [A, B]. A root item passed in
            // gives an empty list.
            result.RemoveAt(result.Count() - 1);
            result.Reverse();
            return result;
        }
    }
}
