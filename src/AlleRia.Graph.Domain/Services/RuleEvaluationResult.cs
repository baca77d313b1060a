using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Result of evaluating a single Rule against a property value.
/// Includes the expression result and any error information.
/// </summary>
public class RuleEvaluationResult
{
    /// <summary>
    /// Gets or sets whether the rule evaluation succeeded.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the evaluation result value.
    /// </summary>
    public object? Result { get; set; }

    /// <summary>
    /// Gets or sets the error message if evaluation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the rule that was evaluated.
    /// </summary>
    public Rule? Rule { get; set; }

    /// <summary>
    /// Gets whether the result indicates a passing rule.
    /// </summary>
    public bool IsValid => Success && Result is bool b && b;

    /// <summary>
    /// Creates a successful rule evaluation result.
    /// </summary>
    public static RuleEvaluationResult Passed(Rule rule, object? result = null) => new()
    {
        Success = true,
        Result = result ?? true,
        Rule = rule
    };

    /// <summary>
    /// Creates a failed rule evaluation result.
    /// </summary>
    public static RuleEvaluationResult Failed(Rule rule, string message, object? result = null) => new()
    {
        Success = true, // Evaluation succeeded, but validation failed
        Result = result ?? false,
        ErrorMessage = message,
        Rule = rule
    };

    /// <summary>
    /// Creates an error result when evaluation fails.
    /// </summary>
    public static RuleEvaluationResult Error(Rule rule, string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage,
        Rule = rule
    };
}
