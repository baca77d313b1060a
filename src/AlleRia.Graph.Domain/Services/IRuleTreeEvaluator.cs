using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for tree-style rule evaluation with full trace.
/// Evaluates rules hierarchically and produces a detailed trace for debugging.
/// </summary>
public interface IRuleTreeEvaluator
{
    /// <summary>
    /// Evaluates a rule tree starting from the root rule.
    /// Also evaluates all active child rules, passing results to their children.
    /// </summary>
    /// <param name="rootRule">The root rule to evaluate.</param>
    /// <param name="context">The validation context.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The complete evaluation trace for the root rule.</returns>
    Task<RuleTreeEvaluationResult> EvaluateTreeAsync(Rule rootRule, RuleValidationContext context, CancellationToken cancellationToken = default);
}
