using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Domain.Entities;

/// <summary>
/// Represents a rule for constraint validation on a node type or node.
/// </summary>
public class Rule
{
    /// <summary>
    /// Gets or sets the unique identifier for the rule.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the foreign key to the parent rule if this is a child rule.
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// Gets or sets the operand ID for logical operations (Any/Not) unifying all operators and constraints.
    /// </summary>
    public int? OperandId { get; set; }

    /// <summary>
    /// Gets or sets the scope ID of the rule.
    /// </summary>
    public int ScopeId { get; set; }

    /// <summary>
    /// Gets or sets the foreign key to the rule's target node type.
    /// </summary>
    public int? TargetTypeId { get; set; }

    /// <summary>
    /// Gets or sets the foreign key to the rule's target property.
    /// </summary>
    public Guid? PropertyId { get; set; }

    /// <summary>
    /// Gets or sets the rule type ID.
    /// </summary>
    public int RuleTypeId { get; set; }

    /// <summary>
    /// Gets or sets the name of the rule.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the rule is active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Gets or sets the order index for grouping evaluation.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets the expression tree JSON for the rule.
    /// </summary>
    public string Expression { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the validation failure message for UI display.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the severity of the rule (e.g., 0: Info, 1: Warning, 2: Error).
    /// </summary>
    public int Severity { get; set; } = 1;

    /// <summary>
    /// Gets or sets the creation timestamp in UTC ticks.
    /// </summary>
    public long CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the last modification timestamp in UTC ticks.
    /// </summary>
    public long ModifiedAt { get; set; }

    /// <summary>
    /// Gets or sets the collection of child rules.
    /// </summary>
    public ICollection<Rule> Children { get; set; } = [];

    /// <summary>
    /// Gets or sets the parent rule.
    /// </summary>
    public Rule? Parent { get; set; }

    /// <summary>
    /// Gets or sets the navigation property to the target property.
    /// </summary>
    public Property? Property { get; set; }

    /// <summary>
    /// Gets the strongly-typed scope value.
    /// </summary>
    public RuleScope Scope => RuleScope.FromValue(ScopeId);

    /// <summary>
    /// Gets the strongly-typed rule type value.
    /// </summary>
    public RuleType Type => RuleType.FromValue(RuleTypeId);

    /// <summary>
    /// Gets the strongly-typed unified operand value.
    /// </summary>
    public AlleRia.Graph.Abstractions.Enums.Operand? Operand =>
        OperandId.HasValue ? AlleRia.Graph.Abstractions.Enums.Operand.FromValue(OperandId.Value) : null;
}
