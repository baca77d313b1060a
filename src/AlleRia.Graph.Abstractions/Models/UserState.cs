namespace AlleRia.Graph.Abstractions.Models;

/// <summary>
/// A user's tree state, built from the graph.
/// </summary>
public class UserState
{
    /// <summary>Gets or sets the root item (the user).</summary>
    public required TreeItem Root { get; set; }

    /// <summary>Gets or sets when the state was last refreshed.</summary>
    public DateTime LastRefresh { get; set; }

    /// <summary>Gets or sets the version, raised on each change.</summary>
    public int Version { get; set; }

    /// <summary>Gets the items by canonical key.</summary>
    public Dictionary<string, TreeItem> Items { get; } = [];

    /// <summary>Gets the canonical keys of the work items by node id.</summary>
    public Dictionary<Guid, string> WorkItemIndex { get; } = [];

    /// <summary>Gets the synthetic edges.</summary>
    public List<SyntheticEdge> SyntheticEdges { get; } = [];

    /// <summary>Gets the evidence by canonical key.</summary>
    public Dictionary<string, List<Evidence>> EvidenceMap { get; } = [];
}

/// <summary>
/// An edge that exists only in the user state.
/// </summary>
public class SyntheticEdge
{
    /// <summary>Gets or sets the source key.</summary>
    public string SourceKey { get; set; } = string.Empty;

    /// <summary>Gets or sets the target key.</summary>
    public string TargetKey { get; set; } = string.Empty;

    /// <summary>Gets or sets the label.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Gets or sets the weight.</summary>
    public double Weight { get; set; }

    /// <summary>Gets or sets the metadata.</summary>
    public Dictionary<string, object> Metadata { get; set; } = [];
}

/// <summary>
/// A property found to support a tree item.
/// </summary>
public class Evidence
{
    /// <summary>Gets or sets the property id.</summary>
    public Guid PropertyId { get; set; }

    /// <summary>Gets or sets the score.</summary>
    public double Score { get; set; }
}

/// <summary>
/// What a sanitization found.
/// </summary>
public class SanitizationResult
{
    /// <summary>Gets or sets whether it succeeded.</summary>
    public bool Success { get; set; }

    /// <summary>Gets or sets when it ran.</summary>
    public DateTime Timestamp { get; set; }

    /// <summary>Gets the sanitized fields.</summary>
    public List<SanitizedField> SanitizedFields { get; } = [];
}

/// <summary>
/// A field that a sanitization masked.
/// </summary>
public class SanitizedField
{
    /// <summary>Gets or sets the field name.</summary>
    public string FieldName { get; set; } = string.Empty;

    /// <summary>Gets or sets why it was masked.</summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>Gets or sets what was done.</summary>
    public string Action { get; set; } = string.Empty;

    /// <summary>Gets or sets where it was.</summary>
    public string Location { get; set; } = string.Empty;
}
