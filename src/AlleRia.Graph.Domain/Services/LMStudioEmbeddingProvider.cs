/*
 * Turns text into an embedding vector by posting it to an LM Studio server's OpenAI-style
 * /v1/embeddings endpoint, and checks whether the configured model appears in the server's
 * /v1/models list. The server address and model id come from configuration, with local defaults,
 * and are fixed at construction. EmbedAsync throws on blank input, on a non-success status or on
 * an empty data array. IsModelLoadedAsync turns every failure into false. The private classes
 * mirror only the JSON fields that the two methods read.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using AlleRia.Graph.Abstractions;

namespace AlleRia.Graph.Domain.Services;

public class LMStudioEmbeddingProvider : IEmbeddingProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<LMStudioEmbeddingProvider> _logger;
    private readonly string _baseUrl;
    private readonly string _modelId;

    public string Name => "lmstudio";

    public LMStudioEmbeddingProvider(HttpClient httpClient, ILogger<LMStudioEmbeddingProvider> logger, IConfiguration configuration)
    {
        _httpClient = httpClient;
        _logger = logger;
        // Missing configuration keys fall back to these defaults; request paths are appended
        // directly, so a base URL ending in a slash yields a doubled slash.
        _baseUrl = configuration["AI:LMStudio:BaseUrl"] ?? "http://localhost:1234";
        _modelId = configuration["AI:LMStudio:EmbeddingModelId"] ?? "nomic-embed-text-v1.5-GGUF";
    }

    public async Task<float[]> EmbedAsync(string text, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ArgumentException("Text cannot be null or whitespace.", nameof(text));

        // The anonymous object serializes with model and input properties, the request shape this
        // endpoint reads.
        var request = new { model = _modelId, input = text };
        var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/v1/embeddings", request, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            // The raw response body becomes both the log entry and the exception message, so the
            // caller sees the server's own error text.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger.LogError("Failed to generate embedding: {Error}", error);
            throw new InvalidOperationException($"Failed to generate embedding: {error}");
        }

        // ReadFromJsonAsync uses the web serializer defaults, which match property names
        // case-insensitively, so the server's lowercase data and embedding fields bind to these
        // classes.
        var result = await response.Content.ReadFromJsonAsync<LMStudioEmbeddingResponse>(cancellationToken: cancellationToken);
        
        if (result?.Data == null || result.Data.Length == 0)
            throw new InvalidOperationException("No embedding data returned from LM Studio.");

        _logger.LogInformation("Successfully generated embedding for text of length {Length}", text.Length);

        // Only the first entry is returned, since a single input string was sent.
        return result.Data[0].Embedding;
    }

    public async Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default)
    {
        try 
        {
            // Best effort check: fetch models list and see if our target model exists
            var response = await _httpClient.GetAsync($"{_baseUrl}/v1/models", cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<LMStudioModelsResponse>(cancellationToken: cancellationToken);
                if (result?.Data != null)
                {
                    // Matching is a case-insensitive substring test, so with the default model id
                    // an entry such as "org/nomic-embed-text-v1.5-GGUF" counts as loaded.
                    return result.Data.Any(m => m.Id.Contains(_modelId, StringComparison.OrdinalIgnoreCase));
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is logged and reported as not loaded instead
            // of being thrown.
            _logger.LogWarning(ex, "Failed to check if model is loaded. Assuming it is not loaded.");
            return false;
        }
    }

    private class LMStudioEmbeddingResponse
    {
        public LMStudioEmbeddingData[] Data { get; set; } = Array.Empty<LMStudioEmbeddingData>();
    }

    private class LMStudioEmbeddingData
    {
        public float[] Embedding { get; set; } = Array.Empty<float>();
    }

    private class LMStudioModelsResponse
    {
        public LMStudioModel[] Data { get; set; } = Array.Empty<LMStudioModel>();
    }

    private class LMStudioModel
    {
        public string Id { get; set; } = string.Empty;
    }
}
