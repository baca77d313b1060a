namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Response from a language model generation request.
/// Contains the generated content and metadata about the generation.
/// </summary>
public class LanguageModelResponse
{
    /// <summary>
    /// Gets or sets the generated response content.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the model ID that generated this response.
    /// </summary>
    public string ModelId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the provider name that generated this response.
    /// </summary>
    public string ProviderName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of tokens used for this generation.
    /// </summary>
    public int? TokensUsed { get; set; }

    /// <summary>
    /// Gets or sets whether the generation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the error message if generation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }
}
