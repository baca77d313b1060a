/*
 * Maps edges to the "Edges" table with caller-assigned ids and ties each edge to two nodes. The
 * source node sees the edge among its outgoing edges and the target node among its incoming ones.
 */
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="Edge"/> entity.
/// </summary>
public class EdgeConfiguration : IEntityTypeConfiguration<Edge>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<Edge> entity)
    {
        entity.ToTable("Edges");
        entity.HasKey(e => e.Id);
        // The database never generates the key, so an edge needs its Id set before it is added and
        // saved.
        entity.Property(e => e.Id).ValueGeneratedNever();

        // Source and target are two separate foreign keys into the same node table; each one fills
        // its own collection on the node.
        entity.HasOne(e => e.Source)
            .WithMany(n => n.OutgoingEdges)
            .HasForeignKey(e => e.SourceId);

        entity.HasOne(e => e.Target)
            .WithMany(n => n.IncomingEdges)
            .HasForeignKey(e => e.TargetId);
    }
}
