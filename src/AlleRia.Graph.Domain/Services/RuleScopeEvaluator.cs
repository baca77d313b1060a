/*
 * Picks the rules that apply to one evaluation scope and hands them to the validation service.
 * EvaluateAsync filters by active flag, scope and target type and orders by Order; when nothing
 * applies it returns success without calling the service. The Entry, Context, Traversal and
 * Mutation methods only build a ScopeEvaluationContext shaped for their scope and delegate to
 * EvaluateAsync. BuildValidationContext then maps that context onto the validation service's
 * input.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Evaluates rules based on their scope.
/// </summary>
public class RuleScopeEvaluator : IRuleScopeEvaluator
{
    private readonly IRuleValidationService _validationService;

    public RuleScopeEvaluator(IRuleValidationService validationService)
    {
        _validationService = validationService;
    }

    /// <summary>
    /// Evaluates rules for a given scope context.
    /// </summary>
    public async Task<ScopeEvaluationResult> EvaluateAsync(
        IEnumerable<Rule> rules,
        ScopeEvaluationContext context,
        CancellationToken cancellationToken = default)
    {
        var applicableRules = rules
            .Where(r => r.IsActive && r.ScopeId == context.Scope.Value)
            .Where(r => context.TargetTypeId == null || r.TargetTypeId == null || r.TargetTypeId == context.TargetTypeId)
            .OrderBy(r => r.Order)
            .ToList();

        if (!applicableRules.Any())
        {
            // Returned before any validation context is built, so the validation service is only
            // ever called with a non-empty rule list.
            return ScopeEvaluationResult.Success(context.Scope);
        }

        // Build validation context
        var validationContext = BuildValidationContext(context);
        
        // Validate all applicable rules
        var results = await _validationService.ValidateAsync(applicableRules, validationContext, cancellationToken);
        
        return ScopeEvaluationResult.FromResults(context.Scope, results);
    }

    /// <summary>
    /// Evaluates entry-scoped rules (per-property validation during entry).
    /// </summary>
    public Task<ScopeEvaluationResult> EvaluateEntryAsync(
        IEnumerable<Rule> rules,
        string propertyName,
        object? value,
        Dictionary<string, object?> allProperties,
        CancellationToken cancellationToken = default)
    {
        var context = new ScopeEvaluationContext
        {
            Scope = RuleScope.Entry,
            PropertyName = propertyName,
            NewValue = value,
            Properties = allProperties
        };

        return EvaluateAsync(rules, context, cancellationToken);
    }

    /// <summary>
    /// Evaluates context-scoped rules (when context variables change).
    /// </summary>
    public Task<ScopeEvaluationResult> EvaluateContextAsync(
        IEnumerable<Rule> rules,
        Dictionary<string, object?> contextVariables,
        Dictionary<string, object?> properties,
        CancellationToken cancellationToken = default)
    {
        // No PropertyName is set here, so the validation context receives an empty property name.
        var context = new ScopeEvaluationContext
        {
            Scope = RuleScope.Context,
            ContextVariables = contextVariables,
            Properties = properties
        };

        return EvaluateAsync(rules, context, cancellationToken);
    }

    /// <summary>
    /// Evaluates traversal-scoped rules (relationship validation).
    /// </summary>
    public Task<ScopeEvaluationResult> EvaluateTraversalAsync(
        IEnumerable<Rule> rules,
        Dictionary<string, object?> sourceProperties,
        Dictionary<string, object?> targetProperties,
        CancellationToken cancellationToken = default)
    {
        // Combine source and target properties with prefixes
        var combinedProperties = new Dictionary<string, object?>();
        foreach (var kvp in sourceProperties)
        {
            // Source keys are stored both prefixed and bare, target keys only prefixed. Source
            // {Name: A} and target {Name: B} give sourceName = A, Name = A and targetName = B.
            combinedProperties[$"source{kvp.Key}"] = kvp.Value;
            combinedProperties[kvp.Key] = kvp.Value; // Also add unprefixed for common properties
        }
        foreach (var kvp in targetProperties)
        {
            combinedProperties[$"target{kvp.Key}"] = kvp.Value;
        }

        var context = new ScopeEvaluationContext
        {
            Scope = RuleScope.Traversal,
            Properties = combinedProperties
        };

        return EvaluateAsync(rules, context, cancellationToken);
    }

    /// <summary>
    /// Evaluates mutation-scoped rules (before value changes).
    /// </summary>
    public Task<ScopeEvaluationResult> EvaluateMutationAsync(
        IEnumerable<Rule> rules,
        string propertyName,
        object? currentValue,
        object? newValue,
        Dictionary<string, object?> allProperties,
        CancellationToken cancellationToken = default)
    {
        // Copies the caller's dictionary so the extra key does not leak into it. For propertyName
        // Price, the current value is exposed as __current_Price.
        var properties = new Dictionary<string, object?>(allProperties)
        {
            [$"__current_{propertyName}"] = currentValue
        };

        var context = new ScopeEvaluationContext
        {
            Scope = RuleScope.Mutation,
            PropertyName = propertyName,
            CurrentValue = currentValue,
            NewValue = newValue,
            Properties = properties
        };

        return EvaluateAsync(rules, context, cancellationToken);
    }

    private static RuleValidationContext BuildValidationContext(ScopeEvaluationContext context)
    {
        // The validation context has no CurrentValue field, so under Mutation scope rules see the
        // old value only through the __current_ property. The four scope-specific methods never
        // set EntityId or CheckUniqueAsync, so only callers that pass their own context to
        // EvaluateAsync can supply them.
        return new RuleValidationContext
        {
            PropertyName = context.PropertyName ?? "",
            Value = context.NewValue,
            AllProperties = context.Properties,
            ContextVariables = context.ContextVariables,
            EntityId = context.EntityId,
            CheckUniqueAsync = context.CheckUniqueAsync
        };
    }
}
