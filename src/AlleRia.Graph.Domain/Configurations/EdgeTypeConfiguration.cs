/*
 * Maps edge types to the "EdgeTypes" table, each with an optional description, a source and a
 * target. Only the source side keeps a back-collection, so a type's EdgeTypes holds just the edge
 * types that start from it.
 */
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="EdgeType"/> entity.
/// </summary>
public class EdgeTypeConfiguration : IEntityTypeConfiguration<EdgeType>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<EdgeType> entity)
    {
        entity.ToTable("EdgeTypes");
        entity.HasKey(t => t.Id);

        // Description is optional, so an edge type can be saved without one.
        entity.Property(t => t.Description)
            .IsRequired(false);

        entity.HasOne(t => t.Source)
            .WithMany(t => t.EdgeTypes)
            .HasForeignKey(t => t.SourceId);

        // WithMany() with no collection means a type cannot reach the edge types that point at it
        // through a navigation.
        entity.HasOne(t => t.Target)
            .WithMany()
            .HasForeignKey(t => t.TargetId);
    }
}
