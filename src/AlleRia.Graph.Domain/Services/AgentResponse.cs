namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Response from an agent orchestration execution.
/// Contains the generated response and metadata about the RAG process.
/// </summary>
public class AgentResponse
{
    /// <summary>
    /// Gets or sets the generated response content from the language model.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the type of query that was executed.
    /// </summary>
    public Abstractions.Enums.QueryType QueryType { get; set; }

    /// <summary>
    /// Gets or sets the number of tokens used by the language model (if available).
    /// </summary>
    public int? TokensUsed { get; set; }

    /// <summary>
    /// Gets or sets whether the execution was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the error message if execution failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the RAG context that was retrieved and used for generation.
    /// </summary>
    public string? RAGContext { get; set; }

    /// <summary>
    /// Gets or sets the model ID that was used for generation.
    /// </summary>
    public string ModelId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the provider name that was used for generation.
    /// </summary>
    public string ProviderName { get; set; } = string.Empty;
}
