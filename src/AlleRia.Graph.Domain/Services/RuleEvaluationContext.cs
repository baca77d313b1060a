namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Context for rule validation that holds property values and service references.
/// Passed to rule validators during evaluation.
/// </summary>
public class RuleEvaluationContext
{
    /// <summary>
    /// Gets or sets the property values available for rule evaluation.
    /// Key is property name, value is the current property value.
    /// </summary>
    public Dictionary<string, object?> Properties { get; set; } = [];

    /// <summary>
    /// Gets or sets dynamic context variables set at evaluation time.
    /// Used by Field and Conditional rule types to resolve variables.
    /// </summary>
    public Dictionary<string, object?> ContextVariables { get; set; } = [];

    /// <summary>
    /// Gets or sets service references for async validation (unique, lookup).
    /// Key is service name (e.g., "Uniqueness", "ExternalApi").
    /// Services are invoked during evaluation for async rules.
    /// </summary>
    public Dictionary<string, Func<string, object?>>? Services { get; set; }
}
