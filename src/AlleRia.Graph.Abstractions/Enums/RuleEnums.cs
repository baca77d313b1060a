using Ardalis.SmartEnum;

namespace AlleRia.Graph.Abstractions.Enums;

/// <summary>
/// When a rule is evaluated.
/// </summary>
public sealed class RuleScope : SmartEnum<RuleScope>
{
    /// <summary>Per property, while a value is entered.</summary>
    public static readonly RuleScope Entry = new(nameof(Entry), 1);

    /// <summary>When context variables change.</summary>
    public static readonly RuleScope Context = new(nameof(Context), 2);

    /// <summary>Across a relationship.</summary>
    public static readonly RuleScope Traversal = new(nameof(Traversal), 3);

    /// <summary>Before a value changes.</summary>
    public static readonly RuleScope Mutation = new(nameof(Mutation), 4);

    private RuleScope(string name, int value) : base(name, value) { }
}

/// <summary>
/// What a rule checks.
/// </summary>
public sealed class RuleType : SmartEnum<RuleType>
{
    /// <summary>A value is present.</summary>
    public static readonly RuleType Required = new(nameof(Required), 1);

    /// <summary>A minimum length.</summary>
    public static readonly RuleType MinLength = new(nameof(MinLength), 2);

    /// <summary>A maximum length.</summary>
    public static readonly RuleType MaxLength = new(nameof(MaxLength), 3);

    /// <summary>A numeric range.</summary>
    public static readonly RuleType Range = new(nameof(Range), 4);

    /// <summary>A regular expression.</summary>
    public static readonly RuleType Pattern = new(nameof(Pattern), 5);

    /// <summary>One of a list of values.</summary>
    public static readonly RuleType AllowedValues = new(nameof(AllowedValues), 6);

    /// <summary>A value no other entity has.</summary>
    public static readonly RuleType Unique = new(nameof(Unique), 7);

    /// <summary>Required when another property is set.</summary>
    public static readonly RuleType RequiredWith = new(nameof(RequiredWith), 8);

    /// <summary>Not together with another property.</summary>
    public static readonly RuleType MutuallyExclusive = new(nameof(MutuallyExclusive), 9);

    /// <summary>An allowed state transition.</summary>
    public static readonly RuleType AllowedTransition = new(nameof(AllowedTransition), 10);

    /// <summary>Another property must be set.</summary>
    public static readonly RuleType RequiresProperty = new(nameof(RequiresProperty), 11);

    /// <summary>An NCalc expression.</summary>
    public static readonly RuleType Expression = new(nameof(Expression), 12);

    private RuleType(string name, int value) : base(name, value) { }
}

/// <summary>
/// Logical operand joining child rules.
/// </summary>
public sealed class Operand : SmartEnum<Operand>
{
    /// <summary>All children hold.</summary>
    public static readonly Operand And = new("AND", 1);

    /// <summary>At least one child holds.</summary>
    public static readonly Operand Or = new("OR", 2);

    /// <summary>The first child does not hold.</summary>
    public static readonly Operand Not = new("NOT", 3);

    private Operand(string name, int value) : base(name, value) { }
}

/// <summary>
/// Severity of a rule.
/// </summary>
public sealed class RuleSeverity : SmartEnum<RuleSeverity>
{
    /// <summary>Information only.</summary>
    public static readonly RuleSeverity Info = new(nameof(Info), 0);

    /// <summary>A warning.</summary>
    public static readonly RuleSeverity Warning = new(nameof(Warning), 1);

    /// <summary>An error.</summary>
    public static readonly RuleSeverity Error = new(nameof(Error), 2);

    private RuleSeverity(string name, int value) : base(name, value) { }
}
