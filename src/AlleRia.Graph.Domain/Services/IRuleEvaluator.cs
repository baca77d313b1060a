using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for evaluating rules against target entities.
/// </summary>
public interface IRuleEvaluator
{
    Task<RuleEvaluationResult> EvaluateAsync(Rule rule, RuleEvaluationContext context, CancellationToken cancellationToken = default);
    Task<object?> EvaluateExpressionAsync(string expression, RuleEvaluationContext context, CancellationToken cancellationToken = default);
}
