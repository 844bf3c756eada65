namespace Tools.TORDENEX;

/// <summary>
/// The manual's description of one class parameter, shown on the Properties tab. Every member
/// starts as an empty string, so an empty Name means no manual row was found.
/// </summary>
public class ParameterDetails
{
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    public string Value { get; set; } = "";
    public string Description { get; set; } = "";
}
