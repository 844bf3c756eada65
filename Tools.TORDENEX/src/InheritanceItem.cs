/*
 * Stores a name and path pair; Clone returns a new instance with both strings.
 */
namespace Tools.TORDENEX;

public class InheritanceItem : ICloneable
{
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";

    #region PropertyChangedStuff

    public object Clone()
    {
        return new InheritanceItem
        {
            Name = this.Name,
            Path = this.Path,
        };
    }
    #endregion
}
