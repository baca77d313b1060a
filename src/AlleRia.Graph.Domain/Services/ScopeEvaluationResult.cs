using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Result of evaluating rules at a specific scope level.
/// Contains all rule results and aggregated errors.
/// </summary>
public class ScopeEvaluationResult
{
    /// <summary>
    /// Whether all rules passed.
    /// </summary>
    public bool IsValid => !Errors.Any();

    /// <summary>
    /// Collection of error messages from failed rules.
    /// </summary>
    public List<RuleValidationResult> Errors { get; set; } = [];

    /// <summary>
    /// Collection of warning messages from failed rules with warning severity.
    /// </summary>
    public List<RuleValidationResult> Warnings { get; set; } = [];

    /// <summary>
    /// All validation results (both errors and warnings).
    /// </summary>
    public List<RuleValidationResult> AllResults { get; set; } = [];

    /// <summary>
    /// The scope level that was evaluated.
    /// </summary>
    public RuleScope Scope { get; set; } = RuleScope.Entry;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static ScopeEvaluationResult Success(RuleScope scope) => new()
    {
        Scope = scope
    };

    /// <summary>
    /// Creates a result from validation results.
    /// </summary>
    public static ScopeEvaluationResult FromResults(RuleScope scope, IEnumerable<RuleValidationResult> results)
    {
        var resultList = results.ToList();

        return new ScopeEvaluationResult
        {
            Scope = scope,
            AllResults = resultList,
            Errors = resultList.Where(r => !r.IsValid && r.Rule?.Severity == RuleSeverity.Error).ToList(),
            Warnings = resultList.Where(r => !r.IsValid && r.Rule?.Severity == RuleSeverity.Warning).ToList()
        };
    }
}
