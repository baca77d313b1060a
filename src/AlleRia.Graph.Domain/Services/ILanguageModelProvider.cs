using ExecutionContext = AlleRia.TinyTools.ExecutionContext;
using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for language model providers - generates text completions.
/// </summary>
public interface ILanguageModelProvider
{
    /// <summary>Name of the provider</summary>
    string Name { get; }
    
    /// <summary>The model capability level (Fast, Code, Reasoning)</summary>
    ModelCapability Capability { get; }
    
    /// <summary>
    /// Generates a completion for the given prompt.
    /// </summary>
    Task<LanguageModelResponse> GenerateAsync(string prompt, ExecutionContext? context = null, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Checks if the model is loaded and ready for inference.
    /// </summary>
    Task<bool> IsModelLoadedAsync(CancellationToken cancellationToken = default);
}
