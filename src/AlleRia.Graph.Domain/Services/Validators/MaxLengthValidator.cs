/*
 * Fails a value whose string form has more characters than the integer in the rule's expression,
 * counting by string Length.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates maximum string length.
    /// Expression: Maximum number of characters allowed (inclusive).
    /// Example: "200"
    /// </summary>
    public class MaxLengthValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.MaxLength;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            // A null, empty or non-integer expression fails the rule itself, not the value, and
            // the message names the bad expression.
            if (!int.TryParse(rule.Expression, out var maxLength))
                return Task.FromResult(RuleValidationResult.Fail($"Invalid MaxLength expression: {rule.Expression}", rule));

            // Null becomes the empty string and so passes any limit of zero or more. Non-strings
            // are measured by their ToString form, e.g. the int 12345 counts as 5 characters.
            var value = context.Value?.ToString() ?? "";

            // The limit is inclusive: with "200", a 200-character value passes and a 201-character
            // value fails.
            if (value.Length <= maxLength)
                return Task.FromResult(RuleValidationResult.Pass(rule));

            var message = RenderMessage(rule.Message, context, maxLength)
                ?? $"{context.PropertyName} must be at most {maxLength} characters";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, int maxLength)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", maxLength.ToString());
        }
    }
}
