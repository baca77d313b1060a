using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Service for validating rules against various targets.
/// </summary>
public interface IRuleValidationService
{
    /// <summary>
    /// Validates a rule against the given context using the appropriate validator.
    /// </summary>
    Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates a rule against multiple targets (e.g., all nodes of a specific type).
    /// </summary>
    Task<IReadOnlyList<RuleValidationResult>> ValidateAsync(IEnumerable<Rule> rules, RuleValidationContext context, CancellationToken cancellationToken = default);
}
