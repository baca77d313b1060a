/*
 * Ranks stored property embeddings by cosine distance to a 768-dimension query vector and returns
 * the closest ones together with their properties. SearchAsync can limit rows to one entity
 * discriminator inside the database query. It then loads every remaining row with its computed
 * distance, drops rows beyond the threshold, sorts by ascending distance and keeps the first limit
 * results in memory. SearchByDiscriminatorAsync runs the same search with the discriminator made
 * mandatory.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Pgvector;
using Pgvector.EntityFrameworkCore;
using System.Threading.Tasks;

namespace AlleRia.Graph.Domain.Services
{
    public class VectorSearchService : IVectorSearch
    {
        private readonly GraphContext _context;
        private readonly ILogger<VectorSearchService> _logger;

        public VectorSearchService(GraphContext context, ILogger<VectorSearchService> logger)
        {
            _context = context;
            _logger = logger;
        }

        public async Task<List<VectorSearchResult>> SearchAsync(
            float[] queryEmbedding,
            int limit = 10,
            float? distanceThreshold = null,
            EntityTypes? discriminator = null,
            CancellationToken cancellationToken = default
        )
        {
            // The query must have exactly 768 values. Stored embeddings of a different length get
            // float.MaxValue from CalculateCosineDistance, so they sort last and are excluded by
            // any threshold.
            if (queryEmbedding == null || queryEmbedding.Length != 768)
                throw new ArgumentException("Query embedding must be 768 dimensions.", nameof(queryEmbedding));

            _logger.LogInformation("Performing vector search with limit {Limit}", limit);

            // Include loads each vector's Property so it can be filtered on and returned in each
            // result.
            var query = _context.PropertyVectors.Include(pv => pv.Property).AsQueryable();

            if (discriminator.HasValue)
                query = query.Where(pv => pv.Property.Discriminator == discriminator.Value);

            // The distance comes from a .NET method in the final projection, so EF Core computes
            // it as rows are read, not in the database.
            var results = await query
                .Select(pv => new VectorSearchResult
                {
                    Property = pv.Property,
                    PropertyVector = pv,
                    Distance = CalculateCosineDistance(pv.Embedding, queryEmbedding)
                })
                .ToListAsync(cancellationToken);

            // The threshold and the limit are applied after ToListAsync, so every row left by the
            // discriminator filter is loaded and scored first.
            if (distanceThreshold.HasValue)
                results = results.Where(r => r.Distance <= distanceThreshold.Value).ToList();

            // Ascending distance puts the most similar vectors first. With the default limit of
            // 10, at most ten results remain, and a limit of zero or less returns an empty list.
            results = results
                .OrderBy(r => r.Distance)
                .Take(limit)
                .ToList();

            _logger.LogInformation("Found {Count} results", results.Count);
            return results;
        }

        public async Task<List<VectorSearchResult>> SearchByDiscriminatorAsync(
            float[] queryEmbedding,
            EntityTypes discriminator,
            int limit = 10,
            float? distanceThreshold = null,
            CancellationToken cancellationToken = default
        )
        {
            return await SearchAsync(queryEmbedding, limit, distanceThreshold, discriminator, cancellationToken);
        }

        /// <summary>
        /// Returns (1 − cosine similarity) / 2, which maps similarity from 1..−1 onto 0..1. For
        /// example, (1,0) against (2,0) gives 0, (1,0) against (0,1) gives 0.5, and (1,0) against
        /// (−1,0) gives 1. The sums are accumulated in float.
        /// </summary>
        private static float CalculateCosineDistance(float[] a, float[] b)
        {
            if (a.Length != b.Length)
                return float.MaxValue;

            float dotProduct = 0;
            float magnitudeA = 0;
            float magnitudeB = 0;

            for (int i = 0; i < a.Length; i++)
            {
                dotProduct += a[i] * b[i];
                magnitudeA += a[i] * a[i];
                magnitudeB += b[i] * b[i];
            }

            // An all-zero vector has no direction and gets 1.0, the top of the normal range, so it
            // ranks with opposite vectors.
            if (magnitudeA == 0 || magnitudeB == 0)
                return 1.0f;

            float cosineSimilarity = dotProduct / (MathF.Sqrt(magnitudeA) * MathF.Sqrt(magnitudeB));

            return (1 - cosineSimilarity) / 2;
        }
    }
}
