namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Context for rendering templates with property values and service references.
/// </summary>
public class TemplateRenderContext
{
    /// <summary>
    /// Gets or sets the name of the property being rendered.
    /// </summary>
    public string? PropertyName { get; set; }

    /// <summary>
    /// Gets or sets the value to use in template rendering.
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Gets or sets the property values available for rendering.
    /// Key is property name, value is the current property value.
    /// </summary>
    public Dictionary<string, object?> Properties { get; set; } = [];

    /// <summary>
    /// Gets or sets service references for async template rendering (unique, lookup).
    /// Key is service name (e.g., "Uniqueness", "ExternalApi").
    /// Services are invoked during rendering for async templates.
    /// </summary>
    public Dictionary<string, Func<string, object?>>? Services { get; set; }

    /// <summary>
    /// Gets or sets the expression to evaluate.
    /// For the Evaluated template type, this expression will be evaluated and its result used.
    /// </summary>
    public string? Expression { get; set; }

    /// <summary>
    /// Gets or sets dynamic context variables set at render time.
    /// Used by Field template type to resolve variables.
    /// </summary>
    public Dictionary<string, object?> ContextVariables { get; set; } = [];
}
