using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Result from a vector similarity search.
/// </summary>
public class VectorSearchResult
{
    /// <summary>
    /// Gets or sets the Property that was matched.
    /// </summary>
    public Property? Property { get; set; }

    /// <summary>
    /// Gets or sets the PropertyVector that was matched.
    /// </summary>
    public PropertyVector? PropertyVector { get; set; }

    /// <summary>
    /// Gets or sets the distance from the query vector (lower = more similar).
    /// </summary>
    public float Distance { get; set; }
}
