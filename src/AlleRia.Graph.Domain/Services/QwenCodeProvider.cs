/*
 * Sends one system-plus-user chat request to a configured chat-completions HTTP endpoint and wraps
 * the outcome in a LanguageModelResponse. HTTP errors, empty replies and most exceptions come back
 * as unsuccessful responses rather than being thrown. The base address, model id and temperature
 * are read once from configuration in the constructor. BuildSystemPrompt puts fixed coding
 * guidelines ahead of any retrieval text carried in the execution context, and IsModelLoadedAsync
 * checks the server's model list for the configured id.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using AlleRia.TinyTools;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ExecutionContext = AlleRia.TinyTools.ExecutionContext;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Language model provider using Qwen Code 3 for C# code generation.
/// </summary>
public class QwenCodeProvider : ILanguageModelProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<QwenCodeProvider> _logger;
    private readonly string _baseUrl;
    private readonly string _modelId;
    private readonly float _temperature;

    public string Name => "qwen-code";
    public Abstractions.Enums.ModelCapability Capability => Abstractions.Enums.ModelCapability.Coding;

    public QwenCodeProvider(
        HttpClient httpClient,
        ILogger<QwenCodeProvider> logger,
        IConfiguration configuration)
    {
        _httpClient = httpClient;
        _logger = logger;
        _baseUrl = configuration["AI:LMStudio:BaseUrl"] ?? "http://localhost:1234";
        _modelId = configuration["AI:Qwen:ModelId"] ?? "qwen3-coder-38b-instruct";
        // Parsed with the invariant culture so a setting like 0.3 reads the same under any locale;
        // a value that is not a number throws here, at construction.
        _temperature = float.Parse(configuration["AI:Qwen:Temperature"] ?? "0.3", CultureInfo.InvariantCulture);
    }

    public async Task<LanguageModelResponse> GenerateAsync(
        string prompt,
        ExecutionContext? context = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(prompt))
            throw new ArgumentException("Prompt cannot be null or whitespace.", nameof(prompt));

        var systemPrompt = BuildSystemPrompt(context);

        // Anonymous object serialized as the request body; the system message always precedes the
        // user prompt and the reply is capped at 4096 tokens.
        var request = new
        {
            model = _modelId,
            messages = new[]
            {
                new { role = "system", content = systemPrompt },
                new { role = "user", content = prompt }
            },
            temperature = _temperature,
            max_tokens = 4096
        };

        try
        {
            var response = await _httpClient.PostAsJsonAsync(
                $"{_baseUrl}/v1/chat/completions",
                request,
                cancellationToken);

            // A non-success status becomes a failed response whose error text is the raw response
            // body.
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Failed to generate code: {Error}", error);
                return new LanguageModelResponse
                {
                    Success = false,
                    ErrorMessage = error,
                    ProviderName = Name,
                    ModelId = _modelId
                };
            }

            var result = await response.Content.ReadFromJsonAsync<ChatCompletionResponse>(cancellationToken);

            if (result?.Choices == null || result.Choices.Length == 0)
            {
                return new LanguageModelResponse
                {
                    Success = false,
                    ErrorMessage = "No response generated",
                    ProviderName = Name,
                    ModelId = _modelId
                };
            }

            _logger.LogInformation("Successfully generated code response");

            // Only the first choice is used. A choice without message content still counts as
            // success with empty Content, and TokensUsed stays null when the server sends no usage
            // block.
            return new LanguageModelResponse
            {
                Success = true,
                Content = result.Choices[0].Message?.Content ?? string.Empty,
                ProviderName = Name,
                ModelId = _modelId,
                TokensUsed = result.Usage?.TotalTokens
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The filter lets an OperationCanceledException escape only when the caller's token
            // was cancelled. Other cancellations, such as an HttpClient timeout, and every other
            // exception become a failed response.
            _logger.LogError(ex, "Error generating code");
            return new LanguageModelResponse
            {
                Success = false,
                ErrorMessage = ex.Message,
                ProviderName = Name,
                ModelId = _modelId
            };
        }
    }

    public async Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _httpClient.GetAsync($"{_baseUrl}/v1/models", cancellationToken);
            // True only for a success status whose data array holds an entry with an id exactly
            // equal to the configured model id; a missing data or id property throws and lands in
            // the catch.
            return response.IsSuccessStatusCode
                && (await response.Content.ReadFromJsonAsync<JsonElement>(cancellationToken)).GetProperty("data")
                    .EnumerateArray().Any(m => m.GetProperty("id").GetString() == _modelId);
        }
        catch
        {
            // Any exception, caller cancellation included, is reported as the model not being
            // loaded.
            return false;
        }
    }

    private static string BuildSystemPrompt(ExecutionContext? context)
    {
        var basePrompt = @"You are an expert C# developer specializing in .NET 10 and C# 14.0.
Your task is to generate high-quality, production-ready C# code.

Guidelines:
- Use file-scoped namespaces
- Use init-only setters where appropriate
- Include XML documentation comments
- Follow C# naming conventions (PascalCase for public members, camelCase for private)
- Use nullable reference types properly
- Prefer async/await for I/O operations
- Include proper error handling
- Use dependency injection patterns";

        if (context != null)
        {
            // Only a non-empty string stored under RAGContext is appended; a value of any other
            // type becomes null through the as cast and is ignored.
            var ragContext = context.Get("RAGContext") as string;
            if (!string.IsNullOrEmpty(ragContext))
            {
                basePrompt += $"\n\nRelevant context from the codebase:\n{ragContext}";
            }
        }

        return basePrompt;
    }

    private class ChatCompletionResponse
    {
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
        /// ReadFromJsonAsync matches the other properties case-insensitively, but the snake_case
        /// total_tokens field needs this explicit name to bind.
        /// </summary>
        [JsonPropertyName("total_tokens")]
        public int TotalTokens { get; set; }
    }
}
