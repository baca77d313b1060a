using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="NodeType"/> entity.
/// </summary>
public class NodeTypeConfiguration : IEntityTypeConfiguration<NodeType>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<NodeType> entity)
    {
        entity.ToTable("NodeTypes");
        entity.HasKey(t => t.Id);

        entity.HasOne(t => t.Parent)
            .WithMany(t => t.Children)
            .HasForeignKey(t => t.ParentId);
    }
}
