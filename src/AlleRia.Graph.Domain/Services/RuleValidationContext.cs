namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Context for rule validation that holds the property value and services.
/// Passed to validators during evaluation.
/// </summary>
public class RuleValidationContext
{
    /// <summary>
    /// Gets or sets the property name being validated.
    /// </summary>
    public string PropertyName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the property value to validate.
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Gets or sets all other property values on the same entity (for cross-field validation).
    /// Key is property name, value is the property value.
    /// </summary>
    public Dictionary<string, object?> AllProperties { get; set; } = [];

    /// <summary>
    /// Service function for checking unique values (used by SQL rules with unique patterns).
    /// Parameters: patternName, value, entityId (optional), CancellationToken
    /// Returns true if the value is unique.
    /// </summary>
    public Func<string, object?, Guid?, CancellationToken, Task<bool>>? CheckUniqueAsync { get; set; }

    /// <summary>
    /// Gets or sets the entity ID for unique validation exclusion.
    /// When checking unique, this entity's ID is excluded from the check.
    /// </summary>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// Gets or sets dynamic context variables that can be set at evaluation time.
    /// Used by Field references and other dynamic rule evaluation scenarios.
    /// </summary>
    public Dictionary<string, object?> ContextVariables { get; set; } = [];
}
