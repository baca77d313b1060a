using System.Text.RegularExpressions;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Renders rule messages with dynamic token replacement.
/// </summary>
public partial class RuleTemplateRenderer : IRuleTemplateRenderer
{
    [System.Text.RegularExpressions.GeneratedRegex(@"\$\{Context\.(\w+)\}")]
    private static partial Regex ContextVariableRegex();
    
    [System.Text.RegularExpressions.GeneratedRegex(@"\$\{Context\.Services\('(\w+)'\)\('([^']+)'\)\}")]
    private static partial Regex ServiceCallRegex();
    
    [System.Text.RegularExpressions.GeneratedRegex(@"\[(\w+)\]")]
    private static partial Regex PropertyReferenceRegex();

    /// <summary>
    /// Renders a message template with the given context.
    /// </summary>
    public string Render(string template, TemplateRenderContext context)
    {
        if (string.IsNullOrEmpty(template))
            return string.Empty;

        // {PropertyKey} and {Expression} are replaced first. Any ${Context...} text they bring in
        // is expanded by the passes below.
        var result = template;
        
        // Replace tokens
        result = result.Replace("{PropertyKey}", context.PropertyName ?? "");
        result = result.Replace("{Expression}", context.Expression ?? "");
        
        // Replace context variables ${Context.Variable}
        result = ContextVariableRegex().Replace(result, match =>
        {
            var key = match.Groups[1].Value;
            // A missing variable keeps its token, and a null value renders as empty.
            return context.ContextVariables.TryGetValue(key, out var value) ? value?.ToString() ?? "" : match.Value;
        });
        
        // Replace service calls ${Context.Services('service')('method')}
        if (context.Services != null)
        {
            // Without Services, service tokens stay in the message unchanged.
            result = ServiceCallRegex().Replace(result, match =>
            {
                var serviceName = match.Groups[1].Value;
                var methodCall = match.Groups[2].Value;
                
                if (context.Services.TryGetValue(serviceName, out var serviceFunc))
                {
                    // Replace [PropertyKey] in method call with actual value
                    var resolvedCall = PropertyReferenceRegex().Replace(methodCall, propMatch =>
                    {
                        var propKey = propMatch.Groups[1].Value;
                        return context.Properties.TryGetValue(propKey, out var value) ? value?.ToString() ?? "" : propMatch.Value;
                    });
                    
                    // Unlike RuleEvaluator, the result is inserted as plain text, unquoted.
                    return serviceFunc(resolvedCall)?.ToString() ?? "";
                }
                return match.Value;
            });
        }

        // The value goes in last, so that it is never read as a template
        result = result.Replace("{Value}", context.Value?.ToString() ?? "");
        
        return result;
    }

    /// <summary>
    /// Renders a rule's message with context.
    /// </summary>
    public string RenderRuleMessage(Rule rule, TemplateRenderContext context)
    {
        // Add rule-specific context
        context.Expression ??= rule.Expression;
        // This sets Expression on the caller's context object, so the caller sees the change after
        // the call.
        return Render(rule.Message, context);
    }
}
