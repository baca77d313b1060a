namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for embedding providers - generates vector embeddings from text.
/// </summary>
public interface IEmbeddingProvider
{
    /// <summary>Name of the provider</summary>
    string Name { get; }

    /// <summary>
    /// Generates a vector embedding from the given text.
    /// </summary>
    Task<float[]> EmbedAsync(string text, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if the model is loaded and ready for inference.
    /// </summary>
    Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default);
}
