/*
 * Hands validation of one property to the injected rule evaluator and gives it every property
 * value and the context variables, so the expression can refer to sibling properties. An empty
 * expression passes. Evaluation errors and a false result both fail, but they carry different
 * messages: the first uses the evaluator's error text, and the second uses the rule's template or
 * a generated message quoting the expression.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates using a NCalc expression. The expression has access to all property values.
    /// Expression should return true for valid values.
    /// Example: "Amount > 0 && Amount <= 1000000"
    /// Example: "Status == 'Approved' || InitiationDate > '2024-01-01'"
    /// </summary>
    public class ExpressionValidator : IRuleValidator
    {
        private readonly IRuleEvaluator _ruleEvaluator;

        public ExpressionValidator(IRuleEvaluator ruleEvaluator)
        {
            _ruleEvaluator = ruleEvaluator;
        }

        public RuleType RuleType => RuleType.Expression;

        public async Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            // Unlike most validators here, a missing expression passes instead of failing.
            if (string.IsNullOrEmpty(rule.Expression))
                return RuleValidationResult.Pass(rule);

            // Only the full property map and the context variables are handed over. Services is
            // set to null on this path.
            var evalContext = new RuleEvaluationContext
            {
                Properties = context.AllProperties,
                ContextVariables = context.ContextVariables,
                Services = null
            };

            var result = await _ruleEvaluator.EvaluateAsync(rule, evalContext, cancellationToken);

            // A Success of false means the evaluation did not complete. IsValid is the
            // expression's own outcome and is read only after that check.
            if (!result.Success)
                return RuleValidationResult.Fail(result.ErrorMessage ?? "Expression evaluation failed", rule);

            if (result.IsValid)
                return RuleValidationResult.Pass(rule);

            // Only {PropertyKey} and {Value} are substituted, so an {Expression} placeholder in
            // the template stays in the message unchanged.
            var message = RenderMessage(rule.Message, context)
                ?? $"{context.PropertyName} failed validation: {rule.Expression}";

            return RuleValidationResult.Fail(message, rule);
        }

        private static string? RenderMessage(string? template, RuleValidationContext context)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "");
        }
    }
}
