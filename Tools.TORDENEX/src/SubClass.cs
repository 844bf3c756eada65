namespace Tools.TORDENEX;

/// <summary>
/// A class inherited from a base, listed under a tree item; selecting it jumps to the class at
/// Path.
/// </summary>
public class SubClass : ICloneable
{
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";

    public object Clone()
    {
        return new SubClass
        {
            Name = this.Name,
            Path = this.Path,
        };
    }
}
