/*
 * Checks that a value converts to a double and lies within an inclusive min,max pair parsed from
 * the expression. A malformed expression and a non-numeric value fail with fixed messages that
 * ignore the rule's template. Only an out-of-range number uses the template or the generated
 * "between" message.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a numeric value is within a range.
    /// Expression: "min,max" (comma-separated, inclusive).
    /// Example: "0,1000000" for amounts between 0 and 1 million
    /// </summary>
    public class RangeValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.Range;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            var parts = rule.Expression?.Split(',');
            // Exactly two parts are required: "0,1000000" gives min 0 and max 1000000, while "5"
            // or "1,2,3" fail. Parsing uses the current culture, and because the text is split on
            // commas, a bound cannot contain a comma. If min is greater than max, no value passes.
            if (parts?.Length != 2 ||
                !double.TryParse(parts[0].Trim(), out var min) ||
                !double.TryParse(parts[1].Trim(), out var max))
            {
                return Task.FromResult(RuleValidationResult.Fail($"Invalid Range expression: {rule.Expression}. Expected format: min,max", rule));
            }

            if (!TryGetNumericValue(context.Value, out var value))
            {
                return Task.FromResult(RuleValidationResult.Fail($"{context.PropertyName} must be a numeric value", rule));
            }

            // Both ends are inclusive: with "0,100", 0 and 100 pass and 100.5 fails.
            if (value >= min && value <= max)
                return Task.FromResult(RuleValidationResult.Pass(rule));

            var message = RenderMessage(rule.Message, context, min, max)
                ?? $"{context.PropertyName} must be between {min} and {max}";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static bool TryGetNumericValue(object? value, out double result)
        {
            result = 0;
            if (value == null) return false;

            // Each numeric case stores the converted number and compares it with itself, which
            // yields true. The exception is a double or float NaN: it is unequal to itself, so it
            // is reported as non-numeric.
            return value switch
            {
                int i => (result = i) == i,
                long l => (result = l) == l,
                double d => (result = d) == d,
                float f => (result = f) == f,
                decimal dc => (result = (double)dc) == (double)dc,
                string s => double.TryParse(s, out result),
                _ => double.TryParse(value.ToString(), out result)
            };
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, double min, double max)
        {
            if (string.IsNullOrEmpty(template)) return null;

            // {Expression} is rebuilt from the parsed bounds, so "0, 100" is shown as "0,100".
            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", $"{min},{max}");
        }
    }
}
