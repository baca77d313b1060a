namespace AlleRia.Graph.Abstractions.Enums;

/// <summary>
/// Types of query an agent answers.
/// </summary>
public enum QueryType
{
    /// <summary>A general query.</summary>
    General,
}

/// <summary>
/// Capabilities of a language model.
/// </summary>
public enum ModelCapability
{
    /// <summary>Reasoning over the graph.</summary>
    Reasoning,

    /// <summary>Writing code.</summary>
    Coding,
}

/// <summary>
/// How much reasoning a workflow needs.
/// </summary>
public enum ReasoningLevel
{
    /// <summary>Deterministic replay only.</summary>
    None,

    /// <summary>Light reasoning.</summary>
    Low,

    /// <summary>Full reasoning.</summary>
    High,
}

/// <summary>
/// Outcome of a checkpoint.
/// </summary>
public enum CheckpointResult
{
    /// <summary>The checkpoint held.</summary>
    Success,

    /// <summary>The checkpoint failed.</summary>
    Failure,
}
