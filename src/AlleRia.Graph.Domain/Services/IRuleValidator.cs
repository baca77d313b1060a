using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for a rule validator that evaluates rules against targets.
/// </summary>
public interface IRuleValidator
{
    /// <summary>
    /// Gets the rule type this validator handles.
    /// </summary>
    RuleType RuleType { get; }

    /// <summary>
    /// Validates a rule against the given target type.
    /// </summary>
    Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default);
}
