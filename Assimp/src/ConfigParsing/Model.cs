using System;
using System.Collections.Generic;

namespace Assimp.ConfigParsing
{
    /// <summary>
    /// Reads and edits the CfgModels class of a config tree rooted at _entry, and keeps a lookup
    /// from each model class name to its entry.
    /// </summary>
    public class Model : IConfigData
    {
        public Entry _entry;
        /// <summary>
        /// Keys are model class names as ParseModels reads them. They are compared
        /// case-sensitively.
        /// </summary>
        public Dictionary<string, Entry> _modelEntries = new Dictionary<string, Entry>();
        public void ParseModels()
        {
            // CfgModels is looked up on every call, and the lookup is refilled from it, so
            // ParseModels always works on the tree as it is now.
            _modelEntries.Clear();
            var cfgModelsEntryPointer = ConfigParser.FindEntry((IntPtr)_entry, "CfgModels");
            if (Entry.Zero != cfgModelsEntryPointer)
            {
                var numberOfEntries = ConfigParser.GetEntryCount(cfgModelsEntryPointer);
                // Each entry under CfgModel is the name of the model
                for (ulong i = 0; i < numberOfEntries; i++)
                {
                    var modelEntryPointer = ConfigParser.GetEntry(cfgModelsEntryPointer, i);
                    if (Entry.Zero != modelEntryPointer)
                    {
                        var unparsedClassName = ConfigParser.GetName(modelEntryPointer);
                        var modelName = ConfigParser.EntryToString((Entry)unparsedClassName);

                        // Entries whose name converts to an empty string are skipped rather than
                        // stored under an empty key.
                        if (modelName.Length <= 0) continue;
                        _modelEntries.Add(modelName, (Entry)modelEntryPointer);
                    }
                }
            }
            else
            {
                ConfigParser.Logger("Could not find CfgModels entry.");
            }
        }

        /// <summary>
        /// Appends sectionName to the model's "sections" array and creates the array when it is
        /// absent. Returns Entry.Zero when the entry is zero, when the array cannot be added, or
        /// when "sections" exists with another type. Nothing here checks whether the name is
        /// already listed.
        /// </summary>
        public Entry AddSection(Entry modelEntry, string sectionName)
        {
            if (Entry.Zero == modelEntry)
            {
                ConfigParser.Logger($"Invalid model entry {modelEntry}.");
                return Entry.Zero;
            }

            // Only the model's own array: an inherited one belongs to the base model.
            var sectionEntryPointer = ConfigParser.FindEntryNoInheritance((IntPtr)modelEntry, "sections");
            if (IntPtr.Zero == sectionEntryPointer)
            {
                ConfigParser.Logger("Could not find \"sections\" entry, adding it.");

                // Since we didn't find the entry, we need to add it.
                sectionEntryPointer = ConfigParser.AddArray((IntPtr)modelEntry, "sections");
                if (IntPtr.Zero == sectionEntryPointer)
                {
                    ConfigParser.Logger("Could not add \"sections\" entry.");
                    return Entry.Zero;
                }
            }

            // An existing "sections" entry of another type is left as it is. The method then
            // returns Entry.Zero without logging.
            if (ConfigParser.GetType(sectionEntryPointer) != ConfigParser.Type.Array)
            {
                return Entry.Zero;
            }

            // Add a section to the sections list
            return (Entry)ConfigParser.AddTextArrayElement(sectionEntryPointer, sectionName);
        }

        /// <summary>
        /// Resolves the class through CfgModels directly, so this overload does not depend on
        /// ParseModels having filled _modelEntries.
        /// </summary>
        public Entry AddSection(string modelClassName, string sectionName)
        {
            // find the "CfgModels" entry
            var cfgEntryPointer = ConfigParser.FindEntry((IntPtr)_entry, "CfgModels");
            if (Entry.Zero == cfgEntryPointer)
            {
                ConfigParser.Logger($"Invalid CfgModels entry {cfgEntryPointer}.");
                return Entry.Zero;
            }

            // Find the class
            var classEntryPointer = ConfigParser.FindEntry(cfgEntryPointer, modelClassName);
            if (Entry.Zero == classEntryPointer)
            {
                ConfigParser.Logger($"Invalid class entry {classEntryPointer}.");
                return Entry.Zero;
            }

            // Find the "sections" entry
            var sectionEntryPointer = ConfigParser.FindEntryNoInheritance(classEntryPointer, "sections");
            if (IntPtr.Zero == sectionEntryPointer)
            {
                ConfigParser.Logger("Could not find \"sections\" entry, adding it.");

                // Since we didn't find the entry, we need to add it.
                sectionEntryPointer = ConfigParser.AddArray(classEntryPointer, "sections");
                if (sectionEntryPointer == IntPtr.Zero)
                {
                    ConfigParser.Logger("Could not add \"sections\" entry.");
                    return Entry.Zero;
                }
            }

            if (ConfigParser.GetType(sectionEntryPointer) != ConfigParser.Type.Array)
            {
                return Entry.Zero;
            }

            // Add a section to the sections list
            return (Entry)ConfigParser.AddTextArrayElement(sectionEntryPointer, sectionName);
        }

        /// <summary>
        /// Models are read by ParseModels; this method does nothing.
        /// </summary>
        public void Parse()
        {
        }
    }
}
