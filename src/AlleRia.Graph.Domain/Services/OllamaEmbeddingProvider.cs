/*
 * Produces an embedding vector by posting text to an Ollama server's /api/embeddings endpoint, and
 * checks whether the configured model is available by asking /api/show about it. The base URL and
 * model id come from configuration, with local defaults. Embedding failures throw, while the
 * availability check reports any failure as false.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using AlleRia.Graph.Abstractions;

namespace AlleRia.Graph.Domain.Services;

public class OllamaEmbeddingProvider : IEmbeddingProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<OllamaEmbeddingProvider> _logger;
    private readonly string _baseUrl;
    private readonly string _modelId;

    public string Name => "ollama";

    public OllamaEmbeddingProvider(HttpClient httpClient, ILogger<OllamaEmbeddingProvider> logger, IConfiguration configuration)
    {
        _httpClient = httpClient;
        _logger = logger;
        _baseUrl = configuration["AI:Ollama:BaseUrl"] ?? "http://localhost:11434";
        _modelId = configuration["AI:Ollama:EmbeddingModelId"] ?? "nomic-embed-text";
    }

    public async Task<float[]> EmbedAsync(string text, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ArgumentException("Text cannot be null or whitespace.", nameof(text));

        // Ollama's endpoint takes the text under prompt, unlike the input field that the LM Studio
        // provider sends.
        var request = new { model = _modelId, prompt = text };
        var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/api/embeddings", request, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            // The server's error body is logged and carried in the exception message.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger.LogError("Failed to generate embedding: {Error}", error);
            throw new InvalidOperationException($"Failed to generate embedding: {error}");
        }

        // The response holds one embedding array directly, bound case-insensitively by the web
        // JSON defaults.
        var result = await response.Content.ReadFromJsonAsync<OllamaEmbeddingResponse>(cancellationToken: cancellationToken);
        
        // An absent or empty array is treated as a failure instead of being returned.
        if (result?.Embedding == null || result.Embedding.Length == 0)
            throw new InvalidOperationException("No embedding data returned from Ollama.");

        _logger.LogInformation("Successfully generated embedding for text of length {Length}", text.Length);

        return result.Embedding;
    }

    public async Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default)
    {
        try 
        {
            var checkRequest = new { name = _modelId };
            // Asks the server to describe the named model; any non-success status, such as for a
            // model it does not have, yields false.
            var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/api/show", checkRequest, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Dictionary<string, object>>(cancellationToken: cancellationToken);
                // Success alone is not taken as proof, so the body must also contain a modelfile
                // key. Values are read as object because only the key matters.
                return result != null && result.ContainsKey("modelfile");
            }
            return false;
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, is logged as a warning and reported as not
            // loaded.
            _logger.LogWarning(ex, "Failed to check if model is loaded. Assuming it is not loaded.");
            return false;
        }
    }

    private class OllamaEmbeddingResponse
    {
        public float[] Embedding { get; set; } = Array.Empty<float>();
    }
}
