using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Pgvector;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Service for generating and managing vector embeddings for properties.
/// </summary>
public class EmbeddingService : IEmbeddingService
{
    private readonly GraphContext _context;
    private readonly IEmbeddingProvider _embeddingProvider;
    private readonly ILogger<EmbeddingService> _logger;
    /// <summary>
    /// Measured in UTF-16 characters, not tokens. Text of this length or shorter is embedded as one
    /// vector with no chunk index.
    /// </summary>
    private const int MaxChunkSize = 2000; // Max characters per chunk

    public EmbeddingService(
        GraphContext context,
        IEmbeddingProvider embeddingProvider,
        ILogger<EmbeddingService> logger)
    {
        _context = context;
        _embeddingProvider = embeddingProvider;
        _logger = logger;
    }

    /// <summary>
    /// Generates an embedding for a property and stores it as a PropertyVector.
    /// </summary>
    /// <param name="property">The property to embed.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The created PropertyVector, or null if embedding was not performed.</returns>
    public async Task<PropertyVector?> EmbedPropertyAsync(
        Property property,
        CancellationToken cancellationToken = default)
    {
        if (!ShouldEmbed(property))
        {
            _logger.LogDebug("Skipping embedding for property {PropertyId}: empty or null value", property.Id);
            return null;
        }

        // ShouldEmbed has already rejected null and whitespace-only values, so the null-forgiving
        // operator holds here.
        var text = property.Value!;

        // Check if we need to chunk the text
        var chunks = ChunkText(text);

        // A single chunk is the original untrimmed text. Its null ChunkIndex and TotalChunks set
        // it apart from chunked vectors.
        if (chunks.Count == 1)
        {
            // Single chunk (most common case)
            var embedding = await _embeddingProvider.EmbedAsync(text, cancellationToken);

            var propertyVector = new PropertyVector
            {
                PropertyId = property.Id,
                Provider = _embeddingProvider.Name,
                ModelId = "nomic-embed-text",
                Embedding = embedding,
                TextSnapshot = text,
                ChunkIndex = null,
                TotalChunks = null,
                CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };

            await _context.PropertyVectors.AddAsync(propertyVector, cancellationToken);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("Created embedding for property {PropertyId}", property.Id);
            return propertyVector;
        }
        else
        {
            // Multiple chunks - create a vector for each chunk
            PropertyVector? firstVector = null;

            // All chunk vectors are added to the context first and saved together below. If an
            // embed call fails partway, the earlier chunks stay tracked as Added but unsaved.
            for (int i = 0; i < chunks.Count; i++)
            {
                var embedding = await _embeddingProvider.EmbedAsync(chunks[i], cancellationToken);

                var propertyVector = new PropertyVector
                {
                    PropertyId = property.Id,
                    Provider = _embeddingProvider.Name,
                    ModelId = "nomic-embed-text",
                    Embedding = embedding,
                    TextSnapshot = chunks[i],
                    ChunkIndex = i,
                    TotalChunks = chunks.Count,
                    CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };

                await _context.PropertyVectors.AddAsync(propertyVector, cancellationToken);

                if (firstVector == null)
                {
                    firstVector = propertyVector;
                }
            }

            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("Created {ChunkCount} embedding chunks for property {PropertyId}",
                chunks.Count, property.Id);

            // Callers get only chunk 0. The other chunks are reachable through PropertyId.
            return firstVector; // Return the first chunk as representative
        }
    }

    /// <summary>
    /// Updates or creates an embedding for a property.
    /// Removes any existing vectors for the property before creating new ones.
    /// </summary>
    public async Task<PropertyVector?> UpdatePropertyEmbeddingAsync(
        Property property,
        CancellationToken cancellationToken = default)
    {
        // Remove existing vectors
        var existingVectors = await _context.PropertyVectors
            .Where(v => v.PropertyId == property.Id)
            .ToListAsync(cancellationToken);

        if (existingVectors.Any())
        {
            // The deletion is saved on its own, before any new embedding is generated.
            _context.PropertyVectors.RemoveRange(existingVectors);
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogDebug("Removed {Count} existing vectors for property {PropertyId}",
                existingVectors.Count, property.Id);
        }

        // Create new embedding
        return await EmbedPropertyAsync(property, cancellationToken);
    }

    /// <summary>
    /// Generates embeddings for multiple properties in batch.
    /// </summary>
    public async Task<int> BatchEmbedPropertiesAsync(
        IEnumerable<Property> properties,
        int batchSize = 10,
        CancellationToken cancellationToken = default)
    {
        // Materialised once, so the count and the grouping enumerate the source only once.
        var propertyList = properties.ToList();
        int successCount = 0;
        int totalCount = propertyList.Count;

        _logger.LogInformation("Starting batch embedding for {Count} properties", totalCount);

        // Process in batches
        var batches = propertyList
            .Select((p, i) => new { Property = p, Index = i })
            .GroupBy(x => x.Index / batchSize)
            .Select(g => g.Select(x => x.Property).ToList())
            .ToList();

        // Batches are cut by Index / batchSize, so 25 properties with batchSize 10 give batches of
        // 10, 10 and 5. A batchSize of 0 throws DivideByZeroException. Batching only paces the
        // progress log, because each property is saved by its own EmbedPropertyAsync call.
        foreach (var batch in batches)
        {
            foreach (var property in batch)
            {
                try
                {
                    // Skipped properties are neither counted as successes nor logged as errors.
                    if (!ShouldEmbed(property))
                    {
                        _logger.LogDebug("Skipping property {PropertyId}: empty or null value", property.Id);
                        continue;
                    }

                    var vector = await EmbedPropertyAsync(property, cancellationToken);

                    if (vector != null)
                    {
                        // Counts properties, not chunks.
                        successCount++;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to embed property {PropertyId}", property.Id);

                    // Drop the vectors of this property that were added but not saved
                    foreach (var entry in _context.ChangeTracker.Entries<PropertyVector>()
                                 .Where(e => e.State == EntityState.Added && e.Entity.PropertyId == property.Id).ToList())
                    {
                        // Detaching stops the next property's SaveChangesAsync from inserting this
                        // property's partial chunks.
                        entry.State = EntityState.Detached;
                    }
                }
            }

            _logger.LogInformation("Batch progress: {Success}/{Total} properties embedded",
                successCount, totalCount);
        }

        _logger.LogInformation("Completed batch embedding: {Success}/{Total} properties embedded",
            successCount, totalCount);

        return successCount;
    }

    /// <summary>
    /// Determines whether a property should be embedded.
    /// </summary>
    public bool ShouldEmbed(Property property)
    {
        // Skip properties with no value
        if (string.IsNullOrWhiteSpace(property.Value))
            return false;

        return true;
    }

    /// <summary>
    /// Splits text into chunks of max size, breaking at word boundaries.
    /// </summary>
    private static List<string> ChunkText(string text)
    {
        // The original text is returned as is, without Trim.
        if (text.Length <= MaxChunkSize)
        {
            return [text];
        }

        var chunks = new List<string>();
        var currentPos = 0;

        while (currentPos < text.Length)
        {
            var chunkSize = Math.Min(MaxChunkSize, text.Length - currentPos);

            // Try to break at word boundary
            if (currentPos + chunkSize < text.Length)
            {
                // The search runs backwards from currentPos + chunkSize over chunkSize characters.
                // It therefore covers the character just past the limit, so a space right at the
                // boundary still gives a full 2000-character chunk.
                var lastSpace = text.LastIndexOf(' ', currentPos + chunkSize, chunkSize);
                // Only ' ' counts as a break. With no space in range the text is cut hard, e.g.
                // 4500 characters with no spaces give chunks of 2000, 2000 and 500.
                if (lastSpace > currentPos)
                {
                    chunkSize = lastSpace - currentPos;
                }
            }

            // Trim can shorten a chunk below chunkSize. It never empties one, because every chunk
            // starts at a non-whitespace character.
            chunks.Add(text.Substring(currentPos, chunkSize).Trim());
            currentPos += chunkSize;

            // Skip whitespace
            while (currentPos < text.Length && char.IsWhiteSpace(text[currentPos]))
            {
                currentPos++;
            }
        }

        return chunks;
    }
}
