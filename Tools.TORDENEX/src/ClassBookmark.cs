namespace Tools.TORDENEX;

/// <summary>
/// A bookmarked class. The list is written to Bookmarks.xml with XmlSerializer, and only the Path
/// elements are read back.
/// </summary>
public class ClassBookmark
{
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";

    /// <summary>
    /// False while the class is not in the loaded tree.
    /// </summary>
    public bool Connected { get; set; }
}
