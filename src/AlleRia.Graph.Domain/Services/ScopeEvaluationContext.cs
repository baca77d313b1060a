using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Context for evaluating rules at a specific scope level.
/// Provides the information needed for property-level, entry-level, or collection-level validation.
/// </summary>
public class ScopeEvaluationContext
{
    /// <summary>
    /// The scope level for this evaluation.
    /// </summary>
    public RuleScope Scope { get; set; } = RuleScope.Entry;

    /// <summary>
    /// The property name being evaluated (for Property scope).
    /// </summary>
    public string? PropertyName { get; set; }

    /// <summary>
    /// The new value being validated (for Property scope).
    /// </summary>
    public object? NewValue { get; set; }

    /// <summary>
    /// The current database value (for change detection).
    /// </summary>
    public object? CurrentValue { get; set; }

    /// <summary>
    /// All properties in the current entry (for Entry scope).
    /// Key is property name, value is the property value.
    /// </summary>
    public Dictionary<string, object?> Properties { get; set; } = [];

    /// <summary>
    /// Dynamic context variables for field references and other runtime context.
    /// </summary>
    public Dictionary<string, object?> ContextVariables { get; set; } = [];

    /// <summary>
    /// The target node type ID (for TargetType filtering).
    /// </summary>
    public int? TargetTypeId { get; set; }

    /// <summary>
    /// Optional entity ID for unique validation (when checking if a value exists for another entity).
    /// </summary>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// Service function for checking unique values (used by async rules).
    /// </summary>
    public Func<string, object?, Guid?, CancellationToken, Task<bool>>? CheckUniqueAsync { get; set; }
}
