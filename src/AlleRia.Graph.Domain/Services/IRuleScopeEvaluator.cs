using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for evaluating rule scopes against target entities.
/// </summary>
public interface IRuleScopeEvaluator
{
    /// <summary>
    /// Evaluates all rules for a specific scope against the provided context.
    /// </summary>
    Task<ScopeEvaluationResult> EvaluateAsync(
        IEnumerable<Rule> rules,
        ScopeEvaluationContext context,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates rules for an Entry scope (single property).
    /// </summary>
    Task<ScopeEvaluationResult> EvaluateEntryAsync(
        IEnumerable<Rule> rules,
        string propertyName,
        object? value,
        Dictionary<string, object?> allProperties,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates rules for a Context scope (multiple properties together).
    /// </summary>
    Task<ScopeEvaluationResult> EvaluateContextAsync(
        IEnumerable<Rule> rules,
        Dictionary<string, object?> contextVariables,
        Dictionary<string, object?> properties,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates rules for a Traversal scope (relationship between entities).
    /// </summary>
    Task<ScopeEvaluationResult> EvaluateTraversalAsync(
        IEnumerable<Rule> rules,
        Dictionary<string, object?> sourceProperties,
        Dictionary<string, object?> targetProperties,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates rules for a Mutation scope (change event).
    /// </summary>
    Task<ScopeEvaluationResult> EvaluateMutationAsync(
        IEnumerable<Rule> rules,
        string propertyName,
        object? currentValue,
        object? newValue,
        Dictionary<string, object?> allProperties,
        CancellationToken cancellationToken = default);
}
