/*
 * Fails a value whose string form has fewer characters than the integer in the rule's expression,
 * counting by string Length.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates minimum string length.
    /// Expression: Minimum number of characters required (inclusive).
    /// Example: "20"
    /// </summary>
    public class MinLengthValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.MinLength;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            // A null, empty or non-integer expression fails the rule itself, not the value.
            if (!int.TryParse(rule.Expression, out var minLength))
                return Task.FromResult(RuleValidationResult.Fail($"Invalid MinLength expression: {rule.Expression}", rule));

            // Null is measured as the empty string, so it fails any minimum above zero. Whitespace
            // counts as characters, so "    " meets a minimum of 4.
            var value = context.Value?.ToString() ?? "";

            // The minimum is inclusive: with "20", a 20-character value passes and a 19-character
            // value fails.
            if (value.Length >= minLength)
                return Task.FromResult(RuleValidationResult.Pass(rule));

            var message = RenderMessage(rule.Message, context, minLength)
                ?? $"{context.PropertyName} must be at least {minLength} characters";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, int minLength)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", minLength.ToString());
        }
    }
}
