/*
 * Creates GraphContext instances on demand through a single factory method.
 */
namespace AlleRia.Graph.Domain;

public interface IGraphContextFactory
{
    GraphContext CreateContext();
}
