using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for embedding services - generates vector embeddings from text.
/// </summary>
public interface IEmbeddingService
{
    /// <summary>
    /// Embeds a single property and upserts the Vector.
    /// </summary>
    Task<PropertyVector?> EmbedPropertyAsync(Property property, CancellationToken cancellationToken = default);

    /// <summary>
    /// Upserts a Vector for a given property (rebuild if hash mismatch).
    /// </summary>
    Task<PropertyVector?> UpdatePropertyEmbeddingAsync(Property property, CancellationToken cancellationToken = default);

    /// <summary>
    /// Batch embedding for multiple properties.
    /// </summary>
    Task<int> BatchEmbedPropertiesAsync(IEnumerable<Property> properties, int batchSize = 10, CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines if a property qualifies for embedding.
    /// </summary>
    bool ShouldEmbed(Property property);
}
