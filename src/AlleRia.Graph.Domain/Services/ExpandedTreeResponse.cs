using AlleRia.Graph.Abstractions.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Response containing an expanded tree structure with metadata.
/// </summary>
public class ExpandedTreeResponse
{
    /// <summary>
    /// Gets the root node of the expanded tree.
    /// </summary>
    public required TreeItem Root { get; init; }

    /// <summary>
    /// Gets the actual depth achieved during expansion.
    /// </summary>
    public int ActualDepth { get; init; }

    /// <summary>
    /// Gets the total number of items in the expanded tree.
    /// </summary>
    public int TotalItems { get; init; }

    /// <summary>
    /// Gets metrics and statistics about the expansion operation.
    /// </summary>
    public Dictionary<string, object> Metrics { get; init; } = new();

    /// <summary>
    /// Gets any warnings generated during expansion.
    /// </summary>
    public List<string> Warnings { get; init; } = [];
}
