/*
 * Declares an asynchronous contract for searching by a query embedding, returning lists of
 * VectorSearchResult with an optional result limit, distance threshold and EntityTypes filter.
 */
using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Domain.Services
{
    public interface IVectorSearch
    {
        Task<List<VectorSearchResult>> SearchAsync(
            float[] queryEmbedding,
            int limit = 10,
            float? distanceThreshold = null,
            EntityTypes? discriminator = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same inputs as SearchAsync, except that the EntityTypes filter is required
        /// rather than optional.
        /// </summary>
        Task<List<VectorSearchResult>> SearchByDiscriminatorAsync(
            float[] queryEmbedding,
            EntityTypes discriminator,
            int limit = 10,
            float? distanceThreshold = null,
            CancellationToken cancellationToken = default);
    }
}
