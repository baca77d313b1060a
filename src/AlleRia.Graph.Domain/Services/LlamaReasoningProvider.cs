/*
 * Sends a prompt to a chat-completions HTTP endpoint and wraps the reply in a
 * LanguageModelResponse. The constructor reads the base URL, model id and temperature from
 * configuration once, using built-in defaults when a key is absent. GenerateAsync builds a system
 * message through BuildSystemPrompt, posts it with the user prompt, and turns HTTP errors, empty
 * replies and most exceptions into a response with Success false instead of throwing.
 * IsModelLoadedAsync queries the model list at the same base URL for the configured id, and the
 * private nested classes mirror only the reply fields that are read.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.TinyTools;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using ExecutionContext = AlleRia.TinyTools.ExecutionContext;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Llama-based reasoning provider implementation.
/// Integrates with LM Studio HTTP API for text generation and reasoning.
/// </summary>
public class LlamaReasoningProvider : ILanguageModelProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<LlamaReasoningProvider> _logger;
    private readonly string _baseUrl;
    private readonly string _modelId;
    private readonly float _temperature;

    public string Name => "llama-reasoning";

    public ModelCapability Capability => ModelCapability.Reasoning;

    public LlamaReasoningProvider(
        HttpClient httpClient,
        ILogger<LlamaReasoningProvider> logger,
        IConfiguration configuration)
    {
        _httpClient = httpClient;
        _logger = logger;
        _baseUrl = configuration["AI:LMStudio:BaseUrl"] ?? "http://localhost:1234";
        _modelId = configuration["AI:Llama:ModelId"] ?? "llama-3.2-3b-instruct";
        // Invariant culture makes "0.7" parse the same under every locale; a non-numeric
        // configured value makes float.Parse throw FormatException here, so construction fails.
        _temperature = float.Parse(configuration["AI:Llama:Temperature"] ?? "0.7", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Generates a response from the Llama reasoning model via LM Studio.
    /// </summary>
    public async Task<LanguageModelResponse> GenerateAsync(
        string prompt,
        ExecutionContext? context = null,
        CancellationToken cancellationToken = default)
    {
        // A blank prompt is the one input fault that throws; every failure after this point is
        // reported through the returned response.
        if (string.IsNullOrWhiteSpace(prompt))
        {
            throw new ArgumentException("Prompt cannot be null or whitespace.", nameof(prompt));
        }

        // Build system prompt from context
        var systemPrompt = BuildSystemPrompt(context);

        // The anonymous members are already lower-case or snake_case, so they serialize under
        // these exact names; max_tokens caps the reply at 2048 tokens.
        var request = new
        {
            model = _modelId,
            messages = new[]
            {
                new { role = "system", content = systemPrompt },
                new { role = "user", content = prompt }
            },
            temperature = _temperature,
            max_tokens = 2048
        };

        try
        {
            var httpResponse = await _httpClient.PostAsJsonAsync(
                $"{_baseUrl}/v1/chat/completions",
                request,
                cancellationToken);

            // On a non-success status the raw response body becomes ErrorMessage, so the caller
            // sees the server's own error text.
            if (!httpResponse.IsSuccessStatusCode)
            {
                var error = await httpResponse.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Failed to generate reasoning: {Error}", error);

                return new LanguageModelResponse
                {
                    Success = false,
                    ErrorMessage = error,
                    ProviderName = Name,
                    ModelId = _modelId
                };
            }

            var response = await httpResponse.Content.ReadFromJsonAsync<ChatCompletionResponse>(
                cancellationToken);

            // Covers both an unparseable or null body and a reply with no choices.
            if (response?.Choices == null || response.Choices.Length == 0)
            {
                return new LanguageModelResponse
                {
                    Success = false,
                    ErrorMessage = "No response generated",
                    ProviderName = Name,
                    ModelId = _modelId
                };
            }

            _logger.LogInformation("Successfully generated reasoning response");

            // Only the first choice is read; a missing message or content yields an empty string,
            // and TokensUsed stays null when the reply has no usage block.
            return new LanguageModelResponse
            {
                Success = true,
                Content = response.Choices[0].Message?.Content ?? string.Empty,
                ProviderName = Name,
                ModelId = _modelId,
                TokensUsed = response.Usage?.TotalTokens
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The filter lets an OperationCanceledException escape only when the caller's token
            // was cancelled; a cancellation from anything else, such as an HttpClient timeout, is
            // logged and returned as a failed response.
            _logger.LogError(ex, "Error generating reasoning");

            return new LanguageModelResponse
            {
                Success = false,
                ErrorMessage = ex.Message,
                ProviderName = Name,
                ModelId = _modelId
            };
        }
    }

    /// <summary>
    /// Checks if the model is loaded and ready for inference.
    /// </summary>
    public async Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _httpClient.GetAsync(
                $"{_baseUrl}/v1/models",
                cancellationToken);

            // The body is parsed only when the status succeeds; the id match is exact and
            // case-sensitive, and a reply lacking "data" or "id" makes GetProperty throw, which
            // the catch below turns into false.
            return response.IsSuccessStatusCode
                && (await response.Content.ReadFromJsonAsync<JsonElement>(cancellationToken)).GetProperty("data")
                    .EnumerateArray().Any(m => m.GetProperty("id").GetString() == _modelId);
        }
        catch
        {
            // Every exception, including cancellation, reports the model as not loaded.
            return false;
        }
    }

    /// <summary>
    /// Builds the system prompt for reasoning from execution context.
    /// </summary>
    private static string BuildSystemPrompt(ExecutionContext? context)
    {
        var basePrompt = """
            You are an expert in graph databases and data modeling.
            Your task is to help users understand and query graph structures.
            
            You understand:
            - Nodes and their types (NodeType)
            - Edges and their relationships (EdgeType)
            - Properties and their values
            - Graph traversal patterns
            - Relationship semantics
            
            Provide clear, concise explanations and help users formulate queries.
            """;

        if (context != null)
        {
            // The "as" cast drops a non-string value, and an empty string is skipped, so the base
            // prompt is returned unchanged in both cases.
            var ragContext = context.Get("RAGContext") as string;
            if (!string.IsNullOrEmpty(ragContext))
            {
                basePrompt += $"\n\nRelevant context from the graph:\n{ragContext}";
            }
        }

        return basePrompt;
    }

    // OpenAI-compatible response types
    private class ChatCompletionResponse
    {
        /// <summary>
        /// Web serializer defaults match property names case-insensitively, so "choices", "usage",
        /// "message" and "content" bind without attributes.
        /// </summary>
        public ChatChoice[]? Choices { get; set; }
        public UsageInfo? Usage { get; set; }
    }

    private class ChatChoice
    {
        public ChatMessage? Message { get; set; }
    }

    private class ChatMessage
    {
        public string? Content { get; set; }
    }

    private class UsageInfo
    {
        /// <summary>
        /// Needed because "total_tokens" differs from TotalTokens by more than letter case.
        /// </summary>
        [JsonPropertyName("total_tokens")]
        public int TotalTokens { get; set; }
    }
}
