using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Pgvector;

namespace AlleRia.Graph.Domain;

/// <summary>
/// The graph's EF Core context: schema "Graph" on PostgreSQL with pgvector.
/// </summary>
public class GraphContext : DbContext
{
    /// <summary>
    /// Creates the context; the options must use Npgsql with UseVector().
    /// </summary>
    public GraphContext(DbContextOptions<GraphContext> options) : base(options)
    {
    }

    /// <summary>Gets the nodes.</summary>
    public DbSet<Node> Nodes => Set<Node>();

    /// <summary>Gets the edges.</summary>
    public DbSet<Edge> Edges => Set<Edge>();

    /// <summary>Gets the node types.</summary>
    public DbSet<NodeType> NodeTypes => Set<NodeType>();

    /// <summary>Gets the edge types.</summary>
    public DbSet<EdgeType> EdgeTypes => Set<EdgeType>();

    /// <summary>Gets the property vectors.</summary>
    public DbSet<PropertyVector> PropertyVectors => Set<PropertyVector>();

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasDefaultSchema("Graph");
        modelBuilder.HasPostgresExtension("vector");
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(GraphContext).Assembly);

        modelBuilder.Entity<Property>()
            .HasDiscriminator(p => p.Discriminator)
            .HasValue<Property>(default)
            .HasValue<NodeProperty>(EntityTypes.Node)
            .HasValue<EdgeProperty>(EntityTypes.Edge)
            .HasValue<NodeTypeProperty>(EntityTypes.NodeType)
            .HasValue<EdgeTypeProperty>(EntityTypes.EdgeType);

        modelBuilder.Entity<PropertyVector>()
            .Property(pv => pv.Embedding)
            .HasConversion(v => new Vector(v), v => v.ToArray());
    }
}
