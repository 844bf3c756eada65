using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;


namespace Assimp.ConfigParsing
{
    /// <summary>
    /// Implements IConfigData interface to provide functionality to read and write config.cpp files.
    /// </summary>
    public class ConfigCpp : IConfigData
    {
        /// <summary>
        /// A struct object pointing to an Entry
        /// </summary>
        public Entry _entry;

        /// <summary>
        /// Default constructor of Config.cpp
        /// </summary>
        public ConfigCpp() { }

        /// <summary>
        /// Constructor of Config.cpp
        /// </summary>
        /// <param name="entry"></param>
        public ConfigCpp(Entry entry) { _entry = entry; }

        /// <summary>
        /// Parses the current Entry object and populates this object to be use later on.
        /// </summary>
        public void Parse() { }

        /// <summary>
        /// Adds a new config file class
        /// </summary>
        /// <param name="className"></param>
        /// <param name="units"></param>
        /// <param name="weapons"></param>
        /// <param name="requiredVersion"></param>
        /// <param name="requiredAddons"></param>
        /// <param name="modules"></param>
        /// <returns></returns>
        public bool AddCfgPatches(string className, List<string> units = null, List<string> weapons = null, double requiredVersion = 0, List<string> requiredAddons = null, List<string> modules = null)
        {
            // Null lists become empty lists so each array below is still written, as an empty
            // array, rather than skipped.
            if(units == null) { units = new List<string>(); }
            if(weapons == null) { weapons = new List<string>(); }
            if(requiredAddons == null) { requiredAddons = new List<string>(); }
            if(modules == null) { modules = new List<string>(); }

            // CfgPatches is added under the root entry; every later step depends on it, so a zero
            // entry ends the method with false before any class is written.
            var cfgPatchesEntry = ConfigParser.AddClass(_entry, "CfgPatches");

            if(Entry.Zero != cfgPatchesEntry)
            {
                var classEntry = ConfigParser.AddClass(cfgPatchesEntry, className);

                if (Entry.Zero != classEntry)
                {
                    // The steps run in a fixed order and stop at the first one that returns a zero
                    // entry, so a failure can leave a partly built class in the tree.
                    if(Entry.Zero == ConfigParser.CreateArray(classEntry, "units", units, true)) { return false; }
                    if(Entry.Zero == ConfigParser.CreateArray(classEntry, "weapons", weapons, true)) { return false; }
                    // requiredVersion defaults to 0, so a caller that passes nothing still gets
                    // the key written with that value.
                    if(Entry.Zero == ConfigParser.AddDoubleValue(classEntry, "requiredVersion", requiredVersion)) { return false; }
                    if(Entry.Zero == ConfigParser.CreateArray(classEntry, "requiredAddons", requiredAddons, true)) { return false; }
                    if(Entry.Zero == ConfigParser.CreateArray(classEntry, "modules", modules, true)) { return false; }
                }
                else { return false; }
            }
            else { return false; }

            // True is returned only when the outer class, the named class and all five members
            // were created.
            return true;
        }
    }

    /// <summary>
    /// ConfigFile class is the composite of the ParamConfig C++ library
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// A struct object pointing to an Entry
        /// </summary>
        public Entry _entry;

        /// <summary>
        /// An instance of the Model class
        /// </summary>
        private Model _model;

        /// <summary>
        /// An instance of the Skeleton class
        /// </summary>
        private Skeleton _skeleton;

        /// <summary>
        /// An instance of the Animation class
        /// </summary>
        private Animation _animation;

        /// <summary>
        /// An instance of the material class
        /// </summary>
        private Material _material;

        /// <summary>
        /// An instance of the ConfigCpp class - Config.cpp file
        /// </summary>
        private ConfigCpp _configCpp;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigFile"/> class.
        /// </summary>
        /// <param name="handlers">The handlers.</param>
        public ConfigFile(params IConfigData[] handlers)
        {
            // Loop through the different handlers and instantiate available ones
            for (int i = 0; i < handlers.Length; i++)
            {
                // The checks are separate ifs, not else-ifs, so a handler matching more than one
                // type is stored in each field it matches; a later handler of the same type
                // replaces an earlier one.
                if (handlers[i] is Model)
                {
                    _model = handlers[i] as Model;
                }
                if (handlers[i] is Skeleton)
                {
                    _skeleton = handlers[i] as Skeleton;
                }
                if (handlers[i] is Animation)
                {
                    _animation = handlers[i] as Animation;
                }
                if (handlers[i] is Material)
                {
                    _material = handlers[i] as Material;
                }
                if (handlers[i] is ConfigCpp)
                {
                    _configCpp = handlers[i] as ConfigCpp;
                }
            }
        }

        /// <summary>
        /// Gets the model instance
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        /// <exception cref="Exception">Instance does not support Models</exception>
        public Model Model
        {
            get
            {
                // The accessors throw rather than return null, so a caller must pass the matching
                // handler to the constructor before using the property.
                if (_model != null) return _model;
                else { throw new Exception("Instance does not support Models"); }
            }
        }

        /// <summary>
        /// Gets the skeleton instance
        /// </summary>
        /// <value>
        /// The skeleton.
        /// </value>
        /// <exception cref="System.Exception">Instance does not support Skeletons</exception>
        public Skeleton Skeleton
        {
            get
            {
                if (_skeleton != null) return _skeleton;
                else { throw new Exception("Instance does not support Skeletons"); }
            }
        }

        /// <summary>
        /// Gets the animation instance
        /// </summary>
        /// <value>
        /// The animation.
        /// </value>
        /// <exception cref="System.Exception">Instance does not support Animations</exception>
        public Animation Animation
        {
            get
            {
                if (_animation != null) return _animation;
                else { throw new Exception("Instance does not support Animations"); }
            }
        }

        /// <summary>
        /// Gets the material instance
        /// </summary>
        /// <value>
        /// The material.
        /// </value>
        /// <exception cref="System.Exception">Instance does not support Materials</exception>
        public Material Material
        {
            get
            {
                if (_material != null) return _material;
                else { throw new Exception("Instance does not support Materials"); }
            }
        }

        /// <summary>
        /// Gets the config.cpp instance
        /// </summary>
        /// <value>
        /// The config.cpp
        /// </value>
        /// <exception cref="System.Exception">Instance does not support Config.cpp files</exception>
        public ConfigCpp ConfigCpp
        {
            get
            {
                if (_configCpp != null) return _configCpp;
                else { throw new Exception("Instance does not support Config.cpp files"); }
            }
        }

        /// <summary>
        /// Any and all properties for all of the instances will be added to this file. 
        /// This is useful for creating files and appending to an existing one. 
        /// Changes are not made to the file until you save.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public ConfigFile Create(string filepath = "")
        {
            // A fresh root entry replaces any earlier one; handlers still holding the old entry
            // are repointed below.
            _entry = ConfigParser.Create();
            ConfigParser.CreateEvaluator(_entry);

            // The path is applied only when it names an existing directory; the default empty
            // string leaves the file path unset.
            if (Directory.Exists(filepath))
            {
                ConfigParser.SetFilePath(_entry, filepath);
            }

            ShareEntry();

            return this;
        }

        /// <summary>
        /// Hands the root entry to every handler, after Create and after Open.
        /// </summary>
        private void ShareEntry()
        {
            // Every handler that was given shares this one root entry, so a value written through
            // any of them lands in the same tree.
            if (_model != null) { _model._entry = _entry; }

            if (_animation != null) { _animation._entry = _entry; }

            if (_material != null) { _material._entry = _entry; }

            if (_skeleton != null) { _skeleton._entry = _entry; }

            // This repeats the skeleton assignment above and has no further effect.
            if (_skeleton != null) { _skeleton._entry = _entry; }

            if (_configCpp != null) { _configCpp._entry = _entry; }
        }

        /// <summary>
        /// Opens a config file this includes any and all include files and child directory config files.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        public ConfigFile Open(string filepath)
        {
            // Match the directory of the file we're trying to open
            string cwd = Path.GetFullPath(filepath);
            // cwd is the directory that holds the file, not the file itself, so the model.cfg
            // search starts beside it.
            cwd = Path.GetDirectoryName(cwd);

            // Get the root pathing for the working directory
            string root = Path.GetPathRoot(cwd);

            // Create a new entry and evaluator in preparation for parsing
            _entry = ConfigParser.Create();
            ConfigParser.CreateEvaluator(_entry);

            // Begin to search for a `model.cfg` in the available directory
            // If `filepath` is /mnt/c/testdir/ - Assume this doesn't have a model.cfg, the parent could have one so we continue
            string modelCfg = Path.Combine(cwd, "model.cfg");

            // The model.cfg beside the file is merged first; the walk below reaches the same
            // directory again last, so that file is merged twice and wins over its parents.
            if (File.Exists(modelCfg))
            {
                var entry_mcfg = ConfigParser.Create();
                ConfigParser.Parse(entry_mcfg, modelCfg);
                ConfigParser.Update(_entry, entry_mcfg);
            }

            // Walk the directories, in order, from / to cwd
            DirectoryInfo current = new DirectoryInfo(cwd);

            // The walk runs only when the file's directory exists; otherwise only the direct check
            // above and the file itself feed the tree.
            if(true == current.Exists)
            {
                // split cwd by the path separator
                var dirs = cwd.Substring(root.Length).Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                // Walking the directories from root to cwd
                // Example `path` = `/mnt/c/projects/GaC`, `file` = `test.cpp` - skip test.cpp
                string path = root;
                // Directories are visited from the root toward cwd, so a model.cfg closer to the
                // file is merged later and overrides values from its ancestors. For
                // /mnt/c/projects the order is /mnt, /mnt/c, /mnt/c/projects.
                foreach(var item in dirs)
                {
                    // path is built up one segment at a time, so each step names the next deeper
                    // directory.
                    DirectoryInfo di = new DirectoryInfo(path = Path.Combine(path, item));
                    if (true == di.Exists)
                    {
                        var mcfg = Path.Combine(di.ToString(), "model.cfg");
                        if (File.Exists(mcfg))
                        {
                            var entry_mcfg = ConfigParser.Create();
                            ConfigParser.Parse(entry_mcfg, mcfg);
                            ConfigParser.Update(_entry, entry_mcfg);
                        }
                    }
                }
            }

            // Parse the config file itself
            var entry = ConfigParser.Create();
            // The file itself is merged last, so its values override every model.cfg merged before
            // it.
            ConfigParser.Parse(entry, filepath);
            ConfigParser.Update(_entry, entry);

            // SetFile runs after the update, tying the root to the parsed file's entry.
            ConfigParser.SetFile(_entry, entry);
            ShareEntry();

            return this;            
        }

        /// <summary>
        /// Merges a ConfigFile file into this instance of ConfigFile file. Changes are not made to file instance until you save.
        /// </summary>
        /// <param name="fileToMerge">The file to merge.</param>
        /// <returns></returns>
        public ConfigFile Merge(ConfigFile fileToMerge)
        {
            // A failed merge is only logged; the method still goes on and returns this instance.
            if (!ConfigParser.Update(_entry, fileToMerge._entry))
            {
                ConfigParser.Logger($"Failed merging file {_entry} into file {fileToMerge}.");
            }

            if (!ConfigParser.SetFile(_entry, fileToMerge._entry))
            {
                ConfigParser.Logger($"Failed updating {_entry}'s entries with {fileToMerge}'s entries.");
            }

            // Empty classes are set to print without parentheses after every merge, whatever the
            // setting was before.
            if (!ConfigParser.SetNoParenthesisIfEmpty(_entry, true))
            {
                ConfigParser.Logger("Failed setting \"noParenthesisIfEmpty\" option.");
            }

            return this;
        }

        /// <summary>
        /// Saves this instance of ConfigFile file including any and all entries inside.
        /// </summary>
        /// <param name="filepath">The filepath to save the file to.</param>
        public void Save(string filepath)
        {
            // The path is stored on the entry before saving, so the entry's recorded path matches
            // where it was written.
            ConfigParser.SetFilePath(_entry, filepath);
            ConfigParser.Save(_entry, filepath);
        }
    }
}
