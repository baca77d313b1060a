namespace AlleRia.Graph.Abstractions.Definitions;

/// <summary>
/// Types of edge types.
/// </summary>
public enum EdgeTypes
{
    /// <summary>The default type.</summary>
    Default,
}
