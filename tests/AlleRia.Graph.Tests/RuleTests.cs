/*
 * Exercises the rule engine through its services. RuleValidationService dispatches a rule to a
 * validator by RuleTypeId and renders its message. RuleEvaluator evaluates expressions against
 * properties, context variables and service callbacks. RuleTreeEvaluator combines child rules
 * under And, Or and Not, RuleScopeEvaluator picks the rules for one scope and splits failures into
 * errors and warnings, and RuleTemplateRenderer fills message tokens. The tree and scope
 * evaluators share the single validation service.
 */
using System.Globalization;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;

namespace AlleRia.Graph.Tests;

public class RuleTests
{
    /// <summary>
    /// One validation service, built around a RuleEvaluator, is shared by every test and by the
    /// tree and scope evaluators below.
    /// </summary>
    private readonly RuleValidationService _validation = new(new RuleEvaluator());

    /// <summary>
    /// Defaults give severity 2 and Entry scope; the rule is named after its type, which the Not
    /// message below relies on.
    /// </summary>
    private static Rule NewRule(RuleType type, string expression = "", int severity = 2, int order = 0, string message = "", RuleScope? scope = null) =>
        new() { Name = type.Name, RuleTypeId = type.Value, Expression = expression, Severity = severity, Order = order, Message = message, ScopeId = (scope ?? RuleScope.Entry).Value };

    /// <summary>
    /// Every value is validated as a property called Field; AllProperties supplies the other
    /// properties that some rule types consult, and is empty by default.
    /// </summary>
    private static RuleValidationContext Value(object? value, Dictionary<string, object?>? all = null) =>
        new() { PropertyName = "Field", Value = value, AllProperties = all ?? [] };

    /// <summary>
    /// Returns null for a pass and the error message for a failure, after checking that the result
    /// refers back to the rule it ran.
    /// </summary>
    private async Task<string?> FailureAsync(Rule rule, RuleValidationContext context)
    {
        var result = await _validation.ValidateAsync(rule, context);
        Assert.Same(rule, result.Rule);
        return result.IsValid ? null : result.ErrorMessage;
    }

    [Fact]
    public async Task EachRuleTypePassesAndFails()
    {
        // The callback decides uniqueness: it reports A1 as already taken and any other value as
        // free.
        RuleValidationContext Code(string code) => new() { PropertyName = "Code", Value = code, CheckUniqueAsync = (_, v, _, _) => Task.FromResult(!Equals(v, "A1")) };
        // Each rule type gets one passing and one failing input. Bounds are inclusive (abc passes
        // both length limits, 100 passes the range), and the string 150 is read as a number.
        // Required rejects whitespace, and AllowedValues ignores case and the space after a comma.
        // A whitespace-only other property counts as absent for MutuallyExclusive.
        // AllowedTransition reads the current value from __current_Field and matches it without
        // regard to case, and Expression reads Amount from AllProperties, comparing the string 5
        // as a number.
        var cases = new (Rule Rule, RuleValidationContext Pass, RuleValidationContext Fail, string Message)[]
        {
            (NewRule(RuleType.Required), Value("x"), Value("  "), "Field is required"),
            (NewRule(RuleType.MinLength, "3"), Value("abc"), Value("ab"), "Field must be at least 3 characters"),
            (NewRule(RuleType.MaxLength, "3"), Value("abc"), Value("abcd"), "Field must be at most 3 characters"),
            (NewRule(RuleType.Range, "0,100"), Value(100), Value("150"), "Field must be between 0 and 100"),
            (NewRule(RuleType.Pattern, @"^[A-Z]{2}\d{4}$"), Value("AB1234"), Value("ab1234"), "Field does not match the required pattern"),
            (NewRule(RuleType.AllowedValues, "Pending, Done"), Value("done"), Value("Open"), "Field must be one of: Pending, Done"),
            (NewRule(RuleType.Unique), Code("B2"), Code("A1"), "Code with value 'A1' already exists"),
            (NewRule(RuleType.RequiredWith, "IsReplacement"), Value(null), Value(null, new() { ["IsReplacement"] = true }), "Field is required when IsReplacement is present"),
            (NewRule(RuleType.MutuallyExclusive, "OriginalJobId"), Value("x", new() { ["OriginalJobId"] = " " }), Value("x", new() { ["OriginalJobId"] = 7 }), "Field and OriginalJobId cannot be used together"),
            (NewRule(RuleType.AllowedTransition, "Pending->Approved"), Value("Approved", new() { ["__current_Field"] = "pending" }), Value("Done", new() { ["__current_Field"] = "Pending" }), "Transition from 'Pending' to 'Done' is not allowed for Field"),
            (NewRule(RuleType.RequiresProperty, "ApprovedBy"), Value(null, new() { ["ApprovedBy"] = "Ann" }), Value("x"), "ApprovedBy is required"),
            (NewRule(RuleType.Expression, "Amount > 0 && Amount <= 1000000"), Value(5, new() { ["Amount"] = "5" }), Value(0, new() { ["Amount"] = 0 }), "Field failed validation: Amount > 0 && Amount <= 1000000"),
        };

        // The cases must cover every RuleType, each with a distinct type id.
        Assert.Equal(RuleType.List.Count, cases.Select(c => c.Rule.RuleTypeId).Distinct().Count());
        foreach (var (rule, pass, fail, message) in cases)
        {
            Assert.Null(await FailureAsync(rule, pass));
            Assert.Equal(message, await FailureAsync(rule, fail));
        }
    }

    [Fact]
    public async Task ValidatorsRenderMessagesAndRejectBadExpressions()
    {
        // A custom message replaces the default one and has its {PropertyKey}, {Value} and
        // {Expression} tokens filled.
        Assert.Equal("Field=ab needs 3", await FailureAsync(NewRule(RuleType.MinLength, "3", message: "{PropertyKey}={Value} needs {Expression}"), Value("ab")));
        Assert.Equal("Invalid MinLength expression: x", await FailureAsync(NewRule(RuleType.MinLength, "x"), Value("ab")));
        Assert.Equal("Invalid Range expression: 1. Expected format: min,max", await FailureAsync(NewRule(RuleType.Range, "1"), Value(1)));
        Assert.Equal("Field must be a numeric value", await FailureAsync(NewRule(RuleType.Range, "0,1"), Value("many")));
        Assert.StartsWith("Invalid regex pattern", await FailureAsync(NewRule(RuleType.Pattern, "("), Value("x")));
        Assert.Equal("Unique validation requires CheckUniqueAsync to be configured", await FailureAsync(NewRule(RuleType.Unique), Value("x")));
        // With no current value in AllProperties, any transition passes.
        Assert.Null(await FailureAsync(NewRule(RuleType.AllowedTransition, "A->B"), Value("Z")));
        // An expression that names an unknown property fails with the evaluator's not-found
        // message.
        Assert.StartsWith("Missing not found", await FailureAsync(NewRule(RuleType.Expression, "Missing > 1"), Value(1)));
    }

    [Fact]
    public async Task RuleListRunsInOrderAndStopsAfterAFailingSeverityOneRule()
    {
        var last = NewRule(RuleType.Required, order: 3);
        var warning = NewRule(RuleType.MinLength, "5", severity: 1, order: 2);
        var error = NewRule(RuleType.MaxLength, "1", severity: 2, order: 1);
        var inactive = NewRule(RuleType.Required, order: 0);
        inactive.IsActive = false;

        // Rules run by ascending Order. The inactive rule (0) yields a pass, and the failing
        // severity 2 MaxLength (1) does not stop the run. The failing severity 1 MinLength (2)
        // does stop it, so the Required rule at Order 3 never produces a result.
        var results = await _validation.ValidateAsync([last, warning, error, inactive], Value("abc"));

        Assert.Equal(new[] { inactive, error, warning }, results.Select(r => r.Rule));
        Assert.Equal(new[] { true, false, false }, results.Select(r => r.IsValid));

        // A rule type id with no validator gives an invalid result rather than an exception.
        var unknown = await _validation.ValidateAsync(new Rule { RuleTypeId = 99 }, Value("x"));
        Assert.False(unknown.IsValid);
        Assert.Equal("No validator registered for rule type: 99", unknown.ErrorMessage);
    }

    [Fact]
    public async Task EvaluatorResolvesPropertiesContextAndServices()
    {
        var evaluator = new RuleEvaluator();
        var context = new RuleEvaluationContext
        {
            Properties = new() { ["Amount"] = "500", ["Code"] = "A1", ["Active"] = "true" },
            ContextVariables = new() { ["Limit"] = 1000, ["Region"] = "EU" },
            Services = new() { ["Lookup"] = call => call == "status A1" ? "open" : "closed" },
        };

        Assert.True((await evaluator.EvaluateAsync(new Rule { Expression = "Amount > 0 && Amount <= 1000000" }, context)).IsValid);
        // ${Context.Name} tokens are read from ContextVariables.
        Assert.Equal(true, await evaluator.EvaluateExpressionAsync("Amount <= ${Context.Limit} && ${Context.Region} == 'EU' && Active", context));
        // A service call names a Services entry and passes it a string with [Code] replaced by
        // that property, giving status A1; the returned open is then compared.
        Assert.Equal(true, await evaluator.EvaluateExpressionAsync("${Context.Services('Lookup')('status [Code]')} == 'open'", context));
        // A non-boolean expression returns its value: 500 * 2 gives 1000.
        Assert.Equal(1000, await evaluator.EvaluateExpressionAsync("Amount * 2", context));

        var tooBig = new Rule { Expression = "Amount > ${Context.Limit}", Message = "too small" };
        var failed = await evaluator.EvaluateAsync(tooBig, context);
        // Success means the expression was evaluated and IsValid carries its outcome; a false
        // outcome reports the rule's Message.
        Assert.True(failed.Success);
        Assert.False(failed.IsValid);
        Assert.Equal("too small", failed.ErrorMessage);

        var missing = await evaluator.EvaluateAsync(new Rule { Expression = "Missing > 1" }, context);
        // An unknown name makes the evaluation itself unsuccessful.
        Assert.False(missing.Success);
        Assert.Contains("Missing not found", missing.ErrorMessage);
        // A rule with no expression counts as valid.
        Assert.True((await evaluator.EvaluateAsync(new Rule(), context)).IsValid);

        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, yet 1.5 from both a context variable and a
        // property must still compare below 2. The finally block restores the culture so later
        // tests are not affected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            context.ContextVariables["Rate"] = 1.5;
            context.Properties["Share"] = "1.5";
            Assert.Equal(true, await evaluator.EvaluateExpressionAsync("${Context.Rate} < 2 && Share < 2", context));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task TreeCombinesChildrenWithAndOrNot()
    {
        var tree = new RuleTreeEvaluator(_validation);
        var shortRule = NewRule(RuleType.MaxLength, "2", message: "too long");
        var requiredRule = NewRule(RuleType.Required, message: "missing");
        // A tree node carries only an operand and its children, and takes the operand's name.
        Rule Node(Operand operand, params Rule[] children) => new() { Name = operand.Name, OperandId = operand.Value, Children = children };

        // And evaluates every child, keeping both results, and collects only the failing child's
        // message.
        var and = await tree.EvaluateTreeAsync(Node(Operand.And, requiredRule, shortRule), Value("abc"));
        Assert.False(and.IsValid);
        Assert.Equal(new[] { "too long" }, and.ErrorMessages);
        Assert.Equal(2, and.Results.Count);

        Assert.True((await tree.EvaluateTreeAsync(Node(Operand.Or, shortRule, requiredRule), Value("abc"))).IsValid);
        // Or passes when any child passes: the empty value is short enough for MaxLength 2, so the
        // nested And with Required does not decide the outcome.
        var or = await tree.EvaluateTreeAsync(Node(Operand.Or, shortRule, Node(Operand.And, requiredRule)), Value(""));
        Assert.True(or.IsValid);
        // Whitespace fails both children (length 3, and blank), so Or reports every message in
        // child order.
        var orFails = await tree.EvaluateTreeAsync(Node(Operand.Or, shortRule, requiredRule), Value("   "));
        Assert.False(orFails.IsValid);
        Assert.Equal(new[] { "too long", "missing" }, orFails.ErrorMessages);

        // Not inverts its child: a passing Required becomes a failure with this fixed message, and
        // a failing MaxLength becomes a pass.
        var not = await tree.EvaluateTreeAsync(Node(Operand.Not, requiredRule), Value("x"));
        Assert.False(not.IsValid);
        Assert.Equal(new[] { "NOT condition failed: Required should not have passed" }, not.ErrorMessages);
        Assert.True((await tree.EvaluateTreeAsync(Node(Operand.Not, shortRule), Value("abc"))).IsValid);
        // An And with no children passes.
        Assert.True((await tree.EvaluateTreeAsync(Node(Operand.And), Value(null))).IsValid);
    }

    [Fact]
    public async Task ScopesSelectTheirRulesAndSplitBySeverity()
    {
        var scopes = new RuleScopeEvaluator(_validation);
        var entryError = NewRule(RuleType.MinLength, "3", severity: RuleSeverity.Error, order: 0, scope: RuleScope.Entry);
        var entryWarning = NewRule(RuleType.MaxLength, "1", severity: RuleSeverity.Warning, order: 1, scope: RuleScope.Entry);
        var contextRule = NewRule(RuleType.Expression, "Amount <= ${Context.Limit}", scope: RuleScope.Context);
        var traversalRule = NewRule(RuleType.Expression, "sourceLevel < targetLevel", scope: RuleScope.Traversal);
        var mutationRule = NewRule(RuleType.AllowedTransition, "Open->Closed", scope: RuleScope.Mutation);
        var otherType = NewRule(RuleType.Required, scope: RuleScope.Entry);
        otherType.TargetTypeId = 9;
        Rule[] rules = [entryError, entryWarning, contextRule, traversalRule, mutationRule, otherType];

        // Entry scope takes all three entry rules here, including otherType, since no target type
        // is given. On ab, MinLength 3 fails as an error, MaxLength 1 fails as a warning, and
        // Required passes.
        var entry = await scopes.EvaluateEntryAsync(rules, "Code", "ab", []);
        Assert.Equal(RuleScope.Entry, entry.Scope);
        Assert.Same(entryError, Assert.Single(entry.Errors).Rule);
        Assert.Same(entryWarning, Assert.Single(entry.Warnings).Rule);
        Assert.Equal(3, entry.AllResults.Count);

        // Context rules read ${Context.Limit} from the first dictionary and Amount from the
        // second.
        Assert.True((await scopes.EvaluateContextAsync(rules, new() { ["Limit"] = 10 }, new() { ["Amount"] = 5 })).IsValid);
        Assert.False((await scopes.EvaluateContextAsync(rules, new() { ["Limit"] = 1 }, new() { ["Amount"] = 5 })).IsValid);
        // Traversal exposes the first dictionary's Level as sourceLevel and the second's as
        // targetLevel.
        Assert.True((await scopes.EvaluateTraversalAsync(rules, new() { ["Level"] = 1 }, new() { ["Level"] = 2 })).IsValid);
        Assert.False((await scopes.EvaluateTraversalAsync(rules, new() { ["Level"] = 3 }, new() { ["Level"] = 2 })).IsValid);
        // Mutation checks the change from the old value to the new one against the Open->Closed
        // transition, so the reverse is rejected.
        Assert.True((await scopes.EvaluateMutationAsync(rules, "Status", "Open", "Closed", [])).IsValid);
        Assert.False((await scopes.EvaluateMutationAsync(rules, "Status", "Closed", "Open", [])).IsValid);

        // With TargetTypeId 4, the rule aimed at type 9 is left out, which leaves the two entry
        // rules that name no target type.
        var typed = await scopes.EvaluateAsync(rules, new ScopeEvaluationContext { Scope = RuleScope.Entry, NewValue = "abc", TargetTypeId = 4 });
        Assert.Equal(2, typed.AllResults.Count);
        // With no rules in scope, the result is valid.
        Assert.True((await scopes.EvaluateAsync([], new ScopeEvaluationContext { Scope = RuleScope.Mutation })).IsValid);
    }

    [Fact]
    public void RendererFillsTokensContextAndServiceCalls()
    {
        var renderer = new RuleTemplateRenderer();
        var context = new TemplateRenderContext
        {
            PropertyName = "Code",
            Value = 42,
            Properties = new() { ["Code"] = "A1" },
            ContextVariables = new() { ["User"] = "Ann" },
            Services = new() { ["Names"] = call => call.ToUpperInvariant() },
        };

        // Placeholders are {PropertyKey}, {Value} and ${Context.*} tokens. [Code] inside a service
        // call is filled from Properties before the call, and an unknown context token stays as
        // written.
        Assert.Equal(
            "Code=42 for Ann: LOOKUP A1 ${Context.Unknown}",
            renderer.Render("{PropertyKey}={Value} for ${Context.User}: ${Context.Services('Names')('lookup [Code]')} ${Context.Unknown}", context));
        // RenderRuleMessage renders the rule's Message and fills {Expression} from the rule.
        Assert.Equal("Code must match ^A", renderer.RenderRuleMessage(new Rule { Expression = "^A", Message = "{PropertyKey} must match {Expression}" }, context));
        Assert.Equal(string.Empty, renderer.Render("", context));

        // Substituted values are not scanned again, so tokens inside Value come out literally.
        context.Value = "${Context.User} ${Context.Services('Names')('x')}";
        Assert.Equal("got ${Context.User} ${Context.Services('Names')('x')}", renderer.Render("got {Value}", context));
    }
}
