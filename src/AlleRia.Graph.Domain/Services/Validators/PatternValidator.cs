/*
 * Tests the value's string form against the rule's .NET regular expression and passes on a match
 * anywhere in the string unless the pattern anchors itself, so "@" passes "a@b". An empty
 * expression, an unparsable pattern and a match that exceeds the one-second timeout each fail with
 * their own fixed message. A plain mismatch uses the rule's template or a generic message.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using System.Text.RegularExpressions;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates against a regular expression pattern.
    /// Expression: Regular expression pattern (use .NET regex syntax).
    /// Example: "^[A-Z]{2}\d{4}$" for license plates
    /// Example: "@" for basic email check (contains @)
    /// </summary>
    public class PatternValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.Pattern;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("Pattern expression is required", rule));

            // A null value is matched as the empty string, so a pattern such as ".*" or "^$" lets
            // it pass.
            var value = context.Value?.ToString() ?? "";

            try
            {
                // A new Regex is built with RegexOptions.Compiled on every call. The one-second
                // timeout bounds each IsMatch call, and exceeding it raises the timeout exception
                // caught below.
                var regex = new Regex(rule.Expression, RegexOptions.Compiled, TimeSpan.FromSeconds(1));

                if (regex.IsMatch(value))
                    return Task.FromResult(RuleValidationResult.Pass(rule));

                var message = RenderMessage(rule.Message, context, rule.Expression)
                    ?? $"{context.PropertyName} does not match the required pattern";

                return Task.FromResult(RuleValidationResult.Fail(message, rule));
            }
            catch (RegexParseException ex)
            {
                // The constructor raises RegexParseException for a malformed pattern. Its message
                // is passed through so the rule author sees the parser's reason.
                return Task.FromResult(RuleValidationResult.Fail($"Invalid regex pattern: {ex.Message}", rule));
            }
            catch (RegexMatchTimeoutException)
            {
                return Task.FromResult(RuleValidationResult.Fail($"Pattern matching timed out", rule));
            }
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, string pattern)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", pattern);
        }
    }
}
