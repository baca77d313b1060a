namespace AlleRia.TinyTools;

/// <summary>
/// Named values handed along an execution, such as "RAGContext".
/// </summary>
public class ExecutionContext
{
    private readonly Dictionary<string, object?> _values = [];

    /// <summary>
    /// Gets a value, or null when none is set.
    /// </summary>
    public object? Get(string key) => _values.GetValueOrDefault(key);

    /// <summary>
    /// Sets a value.
    /// </summary>
    public void Set(string key, object? value) => _values[key] = value;
}
