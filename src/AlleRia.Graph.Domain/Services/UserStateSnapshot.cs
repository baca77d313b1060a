using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Represents a complete snapshot of user state for warm-start caching.
/// </summary>
public class UserStateSnapshot
{
    /// <summary>
    /// Gets the schema version of this snapshot for forward/backward compatibility.
    /// Version "1.0" uses JSON structure.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// Gets the user ID this snapshot belongs to.
    /// </summary>
    public required Guid UserId { get; init; }

    /// <summary>
    /// Gets the root node key for validation.
    /// </summary>
    public required string RootNodeKey { get; init; }

    /// <summary>
    /// Gets the timestamp when this snapshot was created.
    /// </summary>
    public required DateTime CreatedAt { get; init; }

    /// <summary>
    /// Gets the serialized tree items with their metadata.
    /// </summary>
    public required Dictionary<string, object> Items { get; init; }

    /// <summary>
    /// Gets the synthetic edges in the snapshot.
    /// </summary>
    public required List<object> SyntheticEdges { get; init; }

    /// <summary>
    /// Gets the canonical keys of the work items by node id.
    /// </summary>
    public Dictionary<Guid, string> WorkItemIndex { get; init; } = [];

    /// <summary>
    /// Gets the evidence attached to tree items, by canonical key.
    /// </summary>
    public Dictionary<string, List<Evidence>> EvidenceMap { get; init; } = [];

    /// <summary>
    /// Gets additional metadata for the snapshot.
    /// </summary>
    public Dictionary<string, object> Metadata { get; init; } = [];
}
