namespace AlleRia.Graph.Abstractions.Models;

/// <summary>
/// A set of changes to the graph.
/// </summary>
public class ChangeSet
{
    /// <summary>Gets or sets the id.</summary>
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// A stored checkpoint.
/// </summary>
public class CheckpointRecord
{
    /// <summary>Gets or sets the id.</summary>
    public string Id { get; set; } = string.Empty;
}
