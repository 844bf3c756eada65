using System;
using System.Collections.Generic;
using System.Linq;

namespace Assimp.ConfigParsing
{
    /// <summary>
    /// UVTransform of a stage
    /// </summary>
    public class UVTransform
    {
        public Entry _entry = Entry.Zero;
        /// <summary>
        /// The defaults are an identity-like transform; a stage that is parsed without a
        /// uvTransform class gets these values.
        /// </summary>
        public List<float> _aside = new List<float>() { 1, 0, 0 };
        public List<float> _up = new List<float>() { 0, 1, 0 };
        public List<float> _dir = new List<float>() { 0, 0, 0 };
        public List<float> _pos = new List<float>() { 0, 0, 1 };

        /// <summary>
        /// UVTransform object
        /// </summary>
        /// <param name="aside"></param>
        /// <param name="up"></param>
        /// <param name="dir"></param>
        /// <param name="pos"></param>
        public UVTransform(List<float> aside, List<float> up, List<float> dir, List<float> pos)
        {
            // The lists are stored as given, not copied, so a later change to a caller's list
            // shows up here.
            _aside = aside;
            _up = up;
            _dir = dir;
            _pos = pos;
        }

        /// <summary>
        /// Default constructor for the UVTransform
        /// </summary>
        public UVTransform() { }
    }

    /// <summary>
    /// Stage instance
    /// </summary>
    public class Stage
    {
        public UVTransform _uvTransform;
        public Entry _entry = Entry.Zero;
        public string _texture = "";
        public string _uvSource = "";

        /// <summary>
        /// Main Constructor for the _stages variables sent to Material instance.
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="uvSource"></param>
        /// <param name="uvTransform"></param>
        public Stage(string texture, string uvSource, UVTransform uvTransform)
        {
            _texture = texture;
            _uvSource = uvSource;
            _uvTransform = uvTransform;
        }

        /// <summary>
        /// Default constructor of the stage object.
        /// </summary>
        public Stage() { }
        
        /// <summary>
        /// Static defaults if we are not present.
        /// </summary>
        private static Dictionary<string, string> _defaultsForSuperShader = new Dictionary<string, string>()
        {
            { "Stage0", "#(argb,8,8,3)color(1.0,0.0,1.0,1.0,CO)" },
            { "Stage1", "#(argb,8,8,3)color(0.5,0.5,1.0,1.0,NOHQ)" },
            { "Stage2", "#(argb,8,8,3)color(0.5,0.5,0.5,0,DT)" },
            { "Stage3", "#(argb,8,8,3)color(0,0,0,0,MC)" },
            { "Stage4", "#(argb,8,8,3)color(1,1,1,1,AS)" },
            { "Stage5", "#(argb,8,8,3)color(1,0,0,1,SMDI)" },
            { "Stage6", "#(ai,64,1,1)fresnel(0.83,1.23)" },
            { "Stage7", "vbs2\\data\\env_land_co.tga" },
            { "StageTI", "#(argb,8,8,3)color(1,0.2,0,0,CA)" }
        };

        /// <summary>
        /// Default stages for PBR shader.
        /// </summary>
        private static Dictionary<string, string> _defaultsForPBRShader = new Dictionary<string, string>()
        {
            { "Stage0", "#(argb,8,8,3)color(1.0,0.0,1.0,1.0,CO)" },
            { "Stage1",	"#(argb,8,8,3)color(0.5,0.5,1,1,NQ)" },
            { "Stage2",	"#(argb,8,8,3)color(0.5,0.5,0.5,0,DT)" },
            { "Stage3",	"#(argb,8,8,3)color(0,0,0,0,MC)" },
            { "Stage4",	"#(argb,8,8,3)color(1,1,1,1,AO)" },
            { "Stage5",	"#(argb,8,8,3)color(1,0,1,1,MR)" },
            { "Stage6",	"#(rgb,8,8,3)color(0.0,0.0,0.0,1,EM)" },
            { "Stage7",	"vbs2\\data\\env_land_pbr_env.tif" },
            { "StageTI", "#(argb,8,8,3)color(1,0.2,0,0,CA)" }
        };
    }

    /// <summary>
    /// Material class to handle processing of materials
    /// </summary>
    public class Material : IConfigData
    {
        public Entry _entry = Entry.Zero;
        public float _specularPower;
        public string _pixelShaderID;
        public string _vertexShaderID;
        public string _surfaceInfo;
        public List<float> _ambient = new List<float>();
        public List<float> _diffuse = new List<float>();
        public List<float> _forcedDiffuse = new List<float>();
        public List<float> _emmisive = new List<float>();
        public List<float> _specular = new List<float>();
        public List<string> _materials = new List<string>();
        public Dictionary<string, Stage> _stages = new Dictionary<string, Stage>();

        /// <summary>
        /// Default constructor of the Material instance
        /// </summary>
        public Material() { }

        /// <summary>
        /// Constructor of the Material instance accepting an Entry
        /// </summary>
        /// <param name="entry"></param>
        public Material(Entry entry) { _entry = entry; }

        /// <summary>
        /// Adds a new stage with the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="stage"></param>
        /// <returns></returns>
        public bool AddStage(string name, Stage stage)
        {
            if (!WriteStage(name, stage)) { return false; }

            // The stage is added to _stages only after every write succeeded; a name already in
            // the dictionary makes Add throw.
            _stages.Add(name, stage);
            return true;
        }

        /// <summary>
        /// Writes the stage's class, texture, uvSource and uvTransform into the tree; _stages is
        /// left as it is.
        /// </summary>
        private bool WriteStage(string name, Stage stage)
        {
            // Each stage becomes a class of the given name under the material root.
            var entry = ConfigParser.AddClass(_entry, name);
            if (Entry.Zero == entry) { return false; }

            // Add the texture
            if (stage._texture.Length > 0)
            {
                // An empty texture or uvSource writes no key at all.
                if (IntPtr.Zero == ConfigParser.AddTextValue(entry, "texture", stage._texture)) { return false; }
            }

            // Add the uvsource
            if (stage._uvSource.Length > 0)
            {
                if (IntPtr.Zero == ConfigParser.AddTextValue(entry, "uvSource", stage._uvSource)) { return false; }
            }

            // Add the uvtransform, unless each of its lists holds the default values
            var defaults = new UVTransform();
            if (null != stage._uvTransform && !(defaults._aside.SequenceEqual(stage._uvTransform._aside)
                && defaults._up.SequenceEqual(stage._uvTransform._up) && defaults._dir.SequenceEqual(stage._uvTransform._dir)
                && defaults._pos.SequenceEqual(stage._uvTransform._pos)))
            {
                var uvEntry = ConfigParser.AddClass(entry, "uvTransform");
                if (IntPtr.Zero == uvEntry) { return false; }

                if (Entry.Zero == ConfigParser.CreateArray(uvEntry, "aside", stage._uvTransform._aside)) { return false; }
                if (Entry.Zero == ConfigParser.CreateArray(uvEntry, "up", stage._uvTransform._up)) { return false; }
                if (Entry.Zero == ConfigParser.CreateArray(uvEntry, "dir", stage._uvTransform._dir)) { return false; }
                if (Entry.Zero == ConfigParser.CreateArray(uvEntry, "pos", stage._uvTransform._pos)) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Creates a rvmat file
        /// </summary>
        /// <param name="rvmatFilePath"></param>
        /// <returns></returns>
        public Material Create(string rvmatFilePath = "")
        {
            _entry = ConfigParser.Create();
            if (Entry.Zero == _entry) { return null; }

            // An empty path is passed on as it is; a false result gives null, as a zero entry does
            // above.
            if (!ConfigParser.SetFilePath(_entry, rvmatFilePath)) { return null; }

            return this;
        }

        /// <summary>
        /// Generates the program tree to be saved to file.
        /// </summary>
        /// <returns></returns>
        public bool Generate()
        {
            // The results of these array and value writes are not checked, so a failure here does
            // not change the return value.
            ConfigParser.CreateArray(_entry, "ambient", _ambient);
            ConfigParser.CreateArray(_entry, "diffuse", _diffuse);
            ConfigParser.CreateArray(_entry, "forcedDiffuse", _forcedDiffuse);
            ConfigParser.CreateArray(_entry, "emmisive", _emmisive);
            ConfigParser.CreateArray(_entry, "specular", _specular);
            ConfigParser.CreateArray(_entry, "materials", _materials);
            ConfigParser.AddFloatValue(_entry, "specularPower", _specularPower);

            if (!string.IsNullOrEmpty(_pixelShaderID))
            {
                if (IntPtr.Zero == ConfigParser.AddTextValue(_entry, "PixelShaderID", _pixelShaderID)) { return false; }
            }

            if (!string.IsNullOrEmpty(_vertexShaderID))
            {
                if (IntPtr.Zero == ConfigParser.AddTextValue(_entry, "VertexShaderID", _vertexShaderID)) { return false; }
            }

            if (!string.IsNullOrEmpty(_surfaceInfo))
            {
                if (IntPtr.Zero == ConfigParser.AddTextValue(_entry, "surfaceInfo", _surfaceInfo)) { return false; }
            }

            // Each stage is written once: one that AddStage already wrote to this tree is skipped.
            foreach (var item in _stages)
            {
                if (Entry.Zero != ConfigParser.FindEntryNoInheritance(_entry, item.Key)) { continue; }

                // The first stage that fails stops the loop and returns false, so later stages are
                // not written.
                if (!WriteStage(item.Key, item.Value)) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Parses the rvmat file pre-determined earlier.
        /// </summary>
        public void Parse()
        {
            var name = Entry.Zero;

            if (Entry.Zero != _entry)
            {
                // Every field is read from the root entry, and stages are read back into a cleared
                // _stages; a zero entry leaves all fields unchanged.
                _stages.Clear();
                _ambient = ConfigParser.FindList<float>(_entry, "ambient");
                _diffuse = ConfigParser.FindList<float>(_entry, "diffuse");
                _forcedDiffuse = ConfigParser.FindList<float>(_entry, "forcedDiffuse");
                _emmisive = ConfigParser.FindList<float>(_entry, "emmisive");
                _specular = ConfigParser.FindList<float>(_entry, "specular");

                _materials = ConfigParser.FindList<string>(_entry, "materials");

                _specularPower = ConfigParser.FindFloatValue(_entry, "specularPower");

                name = ConfigParser.FindTextValue(_entry, "PixelShaderID");
                if (Entry.Zero != name) { _pixelShaderID = ConfigParser.EntryToString(name); }

                name = ConfigParser.FindTextValue(_entry, "VertexShaderID");
                if (Entry.Zero != name) { _vertexShaderID = ConfigParser.EntryToString(name); }

                name = ConfigParser.FindTextValue(_entry, "surfaceInfo");
                if (Entry.Zero != name) { _surfaceInfo = ConfigParser.EntryToString(name); }

                // Get stages
                ParseStage(ConfigParser.FindEntry(_entry, "Stage0"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage1"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage2"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage3"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage4"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage5"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage6"));
                ParseStage(ConfigParser.FindEntry(_entry, "Stage7"));
                ParseStage(ConfigParser.FindEntry(_entry, "StageTI"));
            }
        }

        /// <summary>
        /// Parses a stage Entry into the stages local dictionary
        /// </summary>
        /// <param name="stage"></param>
        private void ParseStage(Entry stage)
        {
            var stageName = Entry.Zero;
            if(Entry.Zero != stage)
            {
                // The stage class's own name is used as the dictionary key.
                stageName = ConfigParser.GetName(stage);
                
                string stageString = "";
                // If the name cannot be read the key is an empty string, so a second such stage
                // would throw on Add.
                if (Entry.Zero != stageName) { stageString = ConfigParser.EntryToString(stageName); }

                var stageTexture = ConfigParser.FindTextValue(stage, "texture");
                var stageTextureString = "";
                // A missing texture or uvSource is kept as an empty string rather than null, which
                // lets AddStage's length checks run safely.
                if (Entry.Zero != stageTexture) { stageTextureString = ConfigParser.EntryToString(stageTexture); }

                var stageUVSource = ConfigParser.FindTextValue(stage, "uvSource");
                var stageUVSourceString = "";
                if (Entry.Zero != stageUVSource) { stageUVSourceString = ConfigParser.EntryToString(stageUVSource); }

                // stage UVTransform we should get this class stored on entry instance
                var stageUVTransform = ConfigParser.FindEntry(stage, "uvTransform");

                if (Entry.Zero != stageUVTransform)
                {
                    // FindList for the arrays
                    var stageUVTransform_aside = ConfigParser.FindList<float>(stageUVTransform, "aside");
                    var stageUVTransform_up = ConfigParser.FindList<float>(stageUVTransform, "up");
                    var stageUVTransform_dir = ConfigParser.FindList<float>(stageUVTransform, "dir");
                    var stageUVTransform_pos = ConfigParser.FindList<float>(stageUVTransform, "pos");

                    // Add the stage to the dictionary
                    _stages.Add(stageString, new Stage(stageTextureString, stageUVSourceString, new UVTransform(stageUVTransform_aside, stageUVTransform_up, stageUVTransform_dir, stageUVTransform_pos)));
                    // The return stops the default-transform Add below from running for the same
                    // stage.
                    return;
                }

                // A stage without a uvTransform class gets the default transform
                _stages.Add(stageString, new Stage(stageTextureString, stageUVSourceString, new UVTransform()));
            }
        }
    }
}
