namespace Tools.TORDENEX;

/// <summary>
/// One row of a batch export CSV: EntryType,ConfigPath,Name,Value. EntryType is "C" for an added
/// class (Value is then its base class path) and empty for a variable.
/// </summary>
public class BatchExportClass
{
    public string EntryType { get; set; } = "";
    public string ConfigPath { get; set; } = "";
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
}
