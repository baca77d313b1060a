/*
 * Picks a validator for each rule by its rule type id, and validates a batch of rules in Order,
 * stopping after a failed rule whose Severity is 1. The constructor builds the lookup once, and
 * the batch overload reuses the single-rule overload for each rule.
 */
using System.Text.Json;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services.Validators;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Main rule validation service that dispatches to specific validators
/// based on rule type.
/// </summary>
public class RuleValidationService : IRuleValidationService
{
    private readonly Dictionary<int, IRuleValidator> _validators;

    public RuleValidationService(IRuleEvaluator ruleEvaluator)
    {
        var validators = new IRuleValidator[]
        {
            new RequiredValidator(),
            new MinLengthValidator(),
            new MaxLengthValidator(),
            new RangeValidator(),
            new PatternValidator(),
            new AllowedValuesValidator(),
            new UniqueValidator(),
            new RequiredWithValidator(),
            new MutuallyExclusiveValidator(),
            new AllowedTransitionValidator(),
            new RequiresPropertyValidator(),
            new ExpressionValidator(ruleEvaluator)
        };

        // ToDictionary throws on duplicate keys, so each validator's RuleType value must be
        // distinct.
        _validators = validators.ToDictionary(v => v.RuleType.Value, v => v);
    }

    public async Task<RuleValidationResult> ValidateAsync(
        Rule rule,
        RuleValidationContext context,
        CancellationToken cancellationToken = default)
    {
        if (!rule.IsActive)
        {
            // Inactive rules pass without reaching any validator.
            return RuleValidationResult.Pass(rule);
        }

        if (!_validators.TryGetValue(rule.RuleTypeId, out var validator))
        {
            // An unregistered RuleTypeId yields a failing result, not an exception.
            return RuleValidationResult.Fail($"No validator registered for rule type: {rule.RuleTypeId}", rule);
        }

        return await validator.ValidateAsync(rule, context, cancellationToken);
    }

    public async Task<IReadOnlyList<RuleValidationResult>> ValidateAsync(
        IEnumerable<Rule> rules,
        RuleValidationContext context,
        CancellationToken cancellationToken = default)
    {
        var results = new List<RuleValidationResult>();
        // OrderBy is stable, so rules with equal Order keep their input order, which decides where
        // a critical stop happens.
        var orderedRules = rules.OrderBy(r => r.Order).ToList();

        foreach (var rule in orderedRules)
        {
            var result = await ValidateAsync(rule, context, cancellationToken);
            results.Add(result);

            // If critical rule fails, stop processing
            if (!result.IsValid && rule.Severity == 1) // Critical
            {
                // The failing critical result is already added, so it is returned with the earlier
                // ones and later rules are skipped.
                break;
            }
        }

        return results;
    }
}
