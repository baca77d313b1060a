using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for rendering rule message templates using NCalc.Async.
/// </summary>
public interface IRuleTemplateRenderer
{
    /// <summary>
    /// Renders a template with the given context variables.
    /// </summary>
    /// <param name="template">The template string to render.</param>
    /// <param name="context">The context containing variable values.</param>
    /// <returns>The rendered string.</returns>
    string Render(string template, TemplateRenderContext context);

    /// <summary>
    /// Renders a rule's message template with the standard rule context.
    /// </summary>
    /// <param name="rule">The rule containing the message template.</param>
    /// <param name="context">The context containing variable values.</param>
    /// <returns>The rendered message.</returns>
    string RenderRuleMessage(Rule rule, TemplateRenderContext context);
}
