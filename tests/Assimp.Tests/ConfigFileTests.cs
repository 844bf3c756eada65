/*
 * Tests for the config file layer. ConfigFile opened on a model file merges each model.cfg from
 * the outer folder inward and then the file's own text; the tests check that merged tree, a
 * CfgPatches patch merged in and saved, and the Model, Material and Skeleton handlers working on
 * the tree. TempFolder.Write puts text at a relative path and returns the full path, which is
 * handed to Open or the parsers. TempFolder.Parse returns a parsed root Entry. Missing files,
 * entries and handlers are expected to give Entry.Zero, empty collections, false or an exception
 * rather than fail.
 */
using Assimp.ConfigParsing;
using Xunit;

namespace Assimp.Tests;

/// <summary>
/// ConfigFile with its handlers: model.cfg merging, CfgPatches, models, materials and skeletons.
/// </summary>
public class ConfigFileTests
{
    /// <summary>
    /// Outer model.cfg. Car and Truck both derive from Default. Truck has no sections of its own,
    /// so it inherits {"base"}; Car adds top = 1 inside its class.
    /// </summary>
    private const string ModelCfg = """
        top = "root";
        shared = "root";
        class CfgModels
        {
            class Default { sections[] = {"base"}; };
            class Car: Default { top = 1; };
            class Truck: Default {};
        };
        """;

    /// <summary>
    /// Inner model.cfg. Its shared overrides the outer root value, and its near is in turn
    /// overridden by the object file. Its Car adds own = 2 to the outer Car rather than replacing
    /// it. CfgSkeletons holds Human for the skeleton tests.
    /// </summary>
    private const string SubModelCfg = """
        shared = "sub";
        near = "sub";
        class CfgModels { class Car { own = 2; }; };
        class CfgSkeletons { class Human { skeletonBones[] = {"pelvis", ""}; }; };
        """;

    /// <summary>
    /// A model folder with model.cfg files at two levels and the file itself below them.
    /// </summary>
    private static string WriteModelFolder(TempFolder folder)
    {
        folder.Write("data/model.cfg", ModelCfg);
        folder.Write("data/sub/model.cfg", SubModelCfg);
        // The returned path is the object file in data/sub, so both model.cfg files lie on its
        // folder path, and its near is the last of the three texts to set a value.
        return folder.Write("data/sub/object.cfg", "near = \"file\";");
    }

    /// <summary>
    /// The values show the merge order. top exists only in the outer file, shared = "sub" shows the
    /// inner model.cfg wins over the outer one, and near = "file" shows the file's own text wins
    /// over both.
    /// </summary>
    private static void AssertMergedShallowToDeep(Entry root)
    {
        Assert.Equal("root", ConfigParser.IntPtrToString(root.FindTextValue("top")));
        Assert.Equal("sub", ConfigParser.IntPtrToString(root.FindTextValue("shared")));
        Assert.Equal("file", ConfigParser.IntPtrToString(root.FindTextValue("near")));
        // Both files' Car classes are merged member by member.
        var car = root.FindEntryPath("CfgModels.Car");
        Assert.Equal(1, car.FindIntValue("top"));
        Assert.Equal(2, car.FindIntValue("own"));
        Assert.Equal("Default", car.FindBase().GetName());
    }

    /// <summary>
    /// The patch starts as an empty ConfigCpp tree, gets CfgPatches.MyPatch from AddCfgPatches, is
    /// merged into the opened file and saved. No weapons were passed, yet the test expects weapons
    /// to read back as an empty list.
    /// </summary>
    [Fact]
    public void OpenMergesModelCfgsAndMergeAndSaveWriteThePatch()
    {
        using var folder = new TempFolder();
        var file = new ConfigFile(new Model()).Open(WriteModelFolder(folder));
        AssertMergedShallowToDeep(file._entry);

        var patch = new ConfigFile(new ConfigCpp()).Create();
        Assert.True(patch.ConfigCpp.AddCfgPatches("MyPatch", new List<string> { "Tank" }, requiredVersion: 0.5));
        file.Merge(patch);
        var path = Path.Combine(folder.Path, "merged.cpp");
        file.Save(path);

        // Reopened with no handler, the saved text must still hold the whole model.cfg merge as
        // well as the patch.
        var saved = new ConfigFile().Open(path)._entry;
        AssertMergedShallowToDeep(saved);
        var myPatch = saved.FindEntryPath("CfgPatches.MyPatch");
        Assert.Equal(new[] { "Tank" }, ConfigParser.ParseArray(myPatch.FindEntry("units")));
        Assert.Empty(ConfigParser.ParseArray(myPatch.FindEntry("weapons")));
        Assert.Equal(0.5, myPatch.FindDoubleValue("requiredVersion"));
    }

    /// <summary>
    /// ParseModelConfig takes only the file path and gives the same merged tree as ConfigFile.Open
    /// with a Model handler.
    /// </summary>
    [Fact]
    public void ParseModelConfigWalksDownTheFilesOwnPath()
    {
        using var folder = new TempFolder();

        AssertMergedShallowToDeep(ConfigParser.ParseModelConfig(WriteModelFolder(folder)));
    }

    /// <summary>
    /// A path that does not exist still opens, to an entry with zero children. Asking a Model-built
    /// ConfigFile for Material throws. A ConfigCpp that was never opened or created refuses
    /// AddCfgPatches.
    /// </summary>
    [Fact]
    public void ConfigFileRefusesMissingHandlersAndEntries()
    {
        using var folder = new TempFolder();
        var file = new ConfigFile(new Model()).Open(Path.Combine(folder.Path, "none.cfg"));

        Assert.Equal(0ul, file._entry.GetEntryCount());
        Assert.Throws<Exception>(() => file.Material);
        Assert.False(new ConfigCpp().AddCfgPatches("MyPatch"));
    }

    /// <summary>
    /// ParseModels keys _modelEntries by class name under CfgModels. Order() sorts the keys, so the
    /// test does not depend on dictionary order.
    /// </summary>
    [Fact]
    public void ModelsAreReadAndSectionsAddedToTheModelItself()
    {
        using var folder = new TempFolder();
        var model = new ConfigFile(new Model()).Open(WriteModelFolder(folder)).Model;
        model.ParseModels();
        Assert.Equal(new[] { "Car", "Default", "Truck" }, model._modelEntries.Keys.Order());
        // A second ParseModels reads the tree as it is now.
        model._entry.FindEntry("CfgModels").AddClass("Bus");
        model.ParseModels();
        Assert.Equal(new[] { "Bus", "Car", "Default", "Truck" }, model._modelEntries.Keys.Order());

        // "car" finds Car though the case differs. Car gets its own sections array holding only
        // "light" instead of the inherited {"base"}.
        Assert.NotEqual(Entry.Zero, model.AddSection("car", "light"));
        // Passing the Default entry appends "more" to Default's own array. Truck sees the change
        // through inheritance, while Car, which now has its own array, does not.
        Assert.NotEqual(Entry.Zero, model.AddSection(model._modelEntries["Default"], "more"));

        // Car has its own array now; Truck still inherits Default's.
        Assert.Equal(new[] { "light" }, ConfigParser.FindList<string>(model._modelEntries["Car"], "sections"));
        Assert.Equal(new[] { "base", "more" }, ConfigParser.FindList<string>(model._modelEntries["Truck"], "sections"));
    }

    [Fact]
    public void ModelsAnswerMissingModelsAndSections()
    {
        using var folder = new TempFolder();
        var model = new Model { _entry = folder.Parse("class CfgModels { class Car { sections = \"x\"; }; };") };

        Assert.Equal(Entry.Zero, model.AddSection(Entry.Zero, "light"));
        Assert.Equal(Entry.Zero, model.AddSection("Plane", "light"));
        // Car exists, but its sections is a text value rather than an array, and AddSection still
        // gives Entry.Zero.
        Assert.Equal(Entry.Zero, model.AddSection("Car", "light"));

        // With no CfgModels class, ParseModels leaves the map empty and every name lookup fails.
        var empty = new Model { _entry = folder.Parse("x = 1;") };
        empty.ParseModels();
        Assert.Empty(empty._modelEntries);
        Assert.Equal(Entry.Zero, empty.AddSection("Car", "light"));
    }

    /// <summary>
    /// Stage1 carries a full uvTransform with aside {2, 0, 0}. Stage2 has only a texture, so its
    /// transform comes from defaults.
    /// </summary>
    private const string Rvmat = """
        ambient[] = {1, 1, 1, 1};
        diffuse[] = {0.5, 0.5, 0.5, 1};
        materials[] = {"a.rvmat"};
        specularPower = 50;
        PixelShaderID = "Super";
        class Stage1
        {
            texture = "t_nohq.paa";
            uvSource = "tex";
            class uvTransform { aside[] = {2, 0, 0}; up[] = {0, 2, 0}; dir[] = {0, 0, 0}; pos[] = {0, 0, 0}; };
        };
        class Stage2 { texture = "t_dt.paa"; };
        """;

    /// <summary>
    /// Stage2 has no uvTransform class, so its _pos shows the default {0, 0, 1}.
    /// </summary>
    [Fact]
    public void MaterialParsesStagesAndGeneratesEachStageOnce()
    {
        using var folder = new TempFolder();
        var material = new Material(folder.Parse(Rvmat, "source.rvmat"));
        material.Parse();
        // A second Parse reads the same stages again.
        material.Parse();
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 1f }, material._diffuse);
        Assert.Equal(50f, material._specularPower);
        Assert.Equal("Super", material._pixelShaderID);
        Assert.Equal(new[] { 2f, 0f, 0f }, material._stages["Stage1"]._uvTransform._aside);
        Assert.Equal(new[] { 0f, 0f, 1f }, material._stages["Stage2"]._uvTransform._pos);

        var path = Path.Combine(folder.Path, "copy.rvmat");
        // Create returns the same Material, so the later calls work on the object already parsed.
        Assert.Same(material, material.Create(path));
        Assert.True(material.AddStage("Stage3", new Stage("t_as.paa", "tex", null)));
        Assert.True(material.Generate());
        Assert.True(ConfigParser.Save(material._entry, path));

        var text = File.ReadAllText(path);
        // Split gives one more piece than the number of matches, so 2 means each class is written
        // exactly once.
        Assert.Equal(2, text.Split("class Stage1").Length);
        Assert.Equal(2, text.Split("class Stage3").Length);
        // Reading the saved text back gives stages in order Stage1, Stage2, Stage3, with Stage2's
        // texture and the materials list kept.
        var copy = new Material(folder.Parse(text, "copy2.rvmat"));
        copy.Parse();
        Assert.Equal(new[] { "Stage1", "Stage2", "Stage3" }, copy._stages.Keys);
        Assert.Equal("t_dt.paa", copy._stages["Stage2"]._texture);
        Assert.Equal(new[] { "a.rvmat" }, copy._materials);
    }

    /// <summary>
    /// With no entry at all, Parse leaves every field empty or null, and AddStage refuses.
    /// </summary>
    [Fact]
    public void MaterialWithoutEntryWritesAndReadsNothing()
    {
        var material = new Material();
        material.Parse();

        Assert.Empty(material._stages);
        Assert.Null(material._pixelShaderID);
        Assert.False(material.AddStage("Stage1", new Stage()));
    }

    /// <summary>
    /// Human comes from the inner model.cfg's CfgSkeletons. Bone.Find reaches head, a grandchild of
    /// pelvis, so it searches below the direct children.
    /// </summary>
    [Fact]
    public void SkeletonsAreReadFromCfgSkeletons()
    {
        using var folder = new TempFolder();
        var skeleton = new ConfigFile(new Skeleton()).Open(WriteModelFolder(folder)).Skeleton;
        skeleton.Parse();
        Assert.True(skeleton.HasSkeleton("Human"));

        var pelvis = new Bone("pelvis");
        var spine = new Bone("spine");
        pelvis._children.Add(spine);
        spine._children.Add(new Bone("head"));
        Assert.Equal("head", pelvis.Find("head")._name);
    }

    /// <summary>
    /// A tree without CfgSkeletons has no skeletons, and a bone with no children finds nothing.
    /// </summary>
    [Fact]
    public void SkeletonsAndBonesAnswerMissingNames()
    {
        using var folder = new TempFolder();
        var skeleton = new Skeleton { _entry = folder.Parse("class CfgModels {};") };
        skeleton.Parse();

        Assert.False(skeleton.HasSkeleton("Human"));
        Assert.Null(new Bone("pelvis").Find("head"));
    }
}
