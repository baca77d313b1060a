using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Result of validating a property value against a rule.
/// </summary>
public class RuleValidationResult
{
    /// <summary>
    /// Gets or sets whether the validation passed.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Gets or sets the error message if validation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the rule that was validated.
    /// </summary>
    public Rule? Rule { get; set; }

    /// <summary>
    /// Creates a successful validation result.
    /// </summary>
    public static RuleValidationResult Pass(Rule? rule = null) => new()
    {
        IsValid = true,
        Rule = rule
    };

    /// <summary>
    /// Creates a failed validation result.
    /// </summary>
    public static RuleValidationResult Fail(string message, Rule? rule = null) => new()
    {
        IsValid = false,
        ErrorMessage = message,
        Rule = rule
    };
}
