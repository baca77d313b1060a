using ExecutionContext = AlleRia.TinyTools.ExecutionContext;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for routing queries to appropriate AI agents based on query type.
/// </summary>
public interface IAgentRouter
{
    /// <summary>Routes a query to the appropriate agent based on query type.</summary>
    Task<AgentResponse> RouteQueryAsync(string query, ExecutionContext? context = null, CancellationToken cancellationToken = default);
    
    /// <summary>Detects the query type from the incoming query string.</summary>
    QueryType DetectQueryType(string query);
    
    /// <summary>Gets the appropriate language model provider for the given query type.</summary>
    ILanguageModelProvider? GetProviderForQueryType(QueryType queryType);
}
