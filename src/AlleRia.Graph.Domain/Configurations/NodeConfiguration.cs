/*
 * Maps nodes to the "Nodes" table with caller-assigned ids. Each node has a type, and it may have
 * a parent among the other nodes. A type lists its nodes, and a parent lists its children.
 */
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="Node"/> entity.
/// </summary>
public class NodeConfiguration : IEntityTypeConfiguration<Node>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<Node> entity)
    {
        entity.ToTable("Nodes");
        entity.HasKey(n => n.Id);
        // The key is not generated on insert, so a new node must carry its Id before it is saved.
        entity.Property(n => n.Id).ValueGeneratedNever();

        entity.HasOne(n => n.Type)
            .WithMany(t => t.Nodes)
            .HasForeignKey(n => n.TypeId);

        // The parent is optional, so a node with no parent is saved with a null ParentId.
        entity.HasOne(n => n.Parent)
            .WithMany(n => n.Children)
            .HasForeignKey(n => n.ParentId)
            .IsRequired(false);
    }
}
