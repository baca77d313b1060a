using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Result of evaluating a Rule tree.
/// Contains overall pass/fail and any error messages.
/// </summary>
public class RuleTreeEvaluationResult
{
    /// <summary>
    /// Gets or sets whether the entire rule tree passed validation.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Gets or sets the error messages from failed rules.
    /// </summary>
    public List<string> ErrorMessages { get; set; } = [];

    /// <summary>
    /// Gets or sets detailed results for each rule evaluated.
    /// Useful for showing which specific rules failed.
    /// </summary>
    public List<RuleValidationResult> Results { get; set; } = [];

    /// <summary>
    /// Gets or sets the root rule that was evaluated.
    /// </summary>
    public Rule? RootRule { get; set; }

    /// <summary>
    /// Creates a successful evaluation result.
    /// </summary>
    public static RuleTreeEvaluationResult Pass(Rule? rootRule = null) => new()
    {
        IsValid = true,
        RootRule = rootRule
    };

    /// <summary>
    /// Creates a failed evaluation result with error messages.
    /// </summary>
    public static RuleTreeEvaluationResult Fail(IEnumerable<string> errors, Rule? rootRule = null) => new()
    {
        IsValid = false,
        ErrorMessages = [.. errors],
        RootRule = rootRule
    };
}
