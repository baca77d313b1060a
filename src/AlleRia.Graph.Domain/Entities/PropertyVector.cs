using System.ComponentModel.DataAnnotations.Schema;

namespace AlleRia.Graph.Domain.Entities;

/// <summary>
/// Vector representation of a Property's Value (a property may have several via different providers, models or versions)
/// </summary>
public class PropertyVector
{
    /// <summary>
    /// Gets or sets the unique identifier for this vector record.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the foreign key to the source Property.
    /// </summary>
    public Guid PropertyId { get; set; }

    /// <summary>
    /// Gets or sets the name of the embedding provider (e.g., "lmstudio").
    /// </summary>
    public string Provider { get; set; } = "lmstudio";

    /// <summary>
    /// Gets or sets the specific embedding model identifier.
    /// </summary>
    public string ModelId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the version string for the model (for cache invalidation).
    /// </summary>
    public string? ModelVersion { get; set; }

    /// <summary>
    /// Gets or sets the quantization type applied to the embedding (e.g., "q8_0").
    /// </summary>
    public string? Quantization { get; set; }

    /// <summary>
    /// Gets or sets the dense floating-point vector embedding.
    /// </summary>
    [Column(TypeName = "vector(768)")]
    public float[] Embedding { get; set; } = new float[768];

    /// <summary>
    /// Gets or sets the text that was actually embedded (for exact reverse lookup / auditing).
    /// </summary>
    public string? TextSnapshot { get; set; }

    /// <summary>
    /// Gets or sets the chunk index if this embedding is part of a multi-chunk property.
    /// </summary>
    public int? ChunkIndex { get; set; }

    /// <summary>
    /// Gets or sets the total number of chunks for this property, if chunked.
    /// </summary>
    public int? TotalChunks { get; set; }

    /// <summary>
    /// Gets or sets the UTC creation timestamp in Unix epoch seconds.
    /// </summary>
    public long CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the UTC modification timestamp in Unix epoch seconds.
    /// </summary>
    public long UpdatedAt { get; set; }

    /// <summary>
    /// Property this vector represents
    /// </summary>
    public Entities.Property? Property { get; set; }
}
