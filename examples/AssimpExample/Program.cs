// Example for Assimp: prints the classes of a config file with their values, then the levels
// of a P3D model with their kinds.
// Usage: dotnet run --project examples/AssimpExample -- <config file> <p3d file>
using System.Globalization;
using System.Reflection;
using Assimp;
using Assimp.ConfigParsing;
using Assimp.P3D;
using Assimp.P3D.Extensions;
using Model = Assimp.P3D.Model;

if (args.Length != 2)
{
    Console.WriteLine("Usage: AssimpExample <config file> <p3d file>");
    return 1;
}

var config = new ConfigFile(new ConfigCpp()).Open(args[0]);
PrintClass(config._entry, "");

var model = new Model();
var error = model.Load(args[1]);
if (error != ErrorCode.OK)
{
    Console.WriteLine($"{args[1]}: {ErrorMessageHelper.GetErrorMessage(error)}");
    return 1;
}
foreach (var level in model.Levels)
{
    // Every Is*LOD check of LevelExtensions that holds for the level names one of its kinds.
    var kinds = typeof(LevelExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Where(x => (bool)x.Invoke(null, new object[] { level }))
        .Select(x => x.Name[2..^3]);
    Console.WriteLine($"{level.GetName()} ({level.GetResolution().ToString(CultureInfo.InvariantCulture)}): {string.Join(", ", kinds)}; " +
        $"{level.GetPointCount()} points, {level.GetFaceCount()} faces, selections: {string.Join(", ", level.GetAllNamedSelectionNames())}");
}
model.Release();
return 0;

static void PrintClass(Entry entry, string indent)
{
    for (ulong i = 0; i < entry.GetEntryCount(); i++)
    {
        var child = entry.GetEntry(i);
        if (child.IsClass())
        {
            Console.WriteLine($"{indent}class {child.GetName()}{(child.HasBaseClass() ? ": " + child.GetBaseClass() : "")}");
            PrintClass(child, indent + "    ");
        }
        else if (child.IsArray())
        {
            Console.WriteLine($"{indent}{child.GetName()}[] = {{{string.Join(", ", ConfigParser.ParseArray(child))}}}");
        }
        else
        {
            Console.WriteLine($"{indent}{child.GetName()} = {Convert.ToString(ConfigParser.GetValue(child), CultureInfo.InvariantCulture)}");
        }
    }
}
