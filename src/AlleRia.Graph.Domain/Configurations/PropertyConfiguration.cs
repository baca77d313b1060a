/*
 * Maps the Property entity to the Properties table for EF Core: column limits, enum storage,
 * defaults, foreign keys and indexes. A Property row can belong to a Node, an Edge, a NodeType or
 * an EdgeType, each through its own foreign key, and is deleted along with that owner.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="Property"/> entity in the AlleRia.Graph.Domain namespace.
/// </summary>
public class PropertyConfiguration : IEntityTypeConfiguration<Property>
{
    public void Configure(EntityTypeBuilder<Property> entity)
    {
        entity.ToTable("Properties");

        // Primary key
        entity.HasKey(p => p.Id);
        // Keys are never generated here, so callers must assign Id before saving; an unassigned
        // key keeps its CLR default and collides with any other unassigned one.
        entity.Property(p => p.Id).ValueGeneratedNever();

        // Properties
        entity.Property(p => p.Discriminator)
            .IsRequired()
            .HasConversion<int>();

        entity.Property(p => p.Name)
            .IsRequired()
            .HasMaxLength(100);

        entity.Property(p => p.Value)
            .HasMaxLength(10000);

        // Stored as the enum member's name, up to 32 characters, so renaming a member means
        // existing rows no longer map to it.
        entity.Property(p => p.Type)
            .HasConversion<string>()
            .HasMaxLength(32);

        entity.Property(p => p.Scope)
            .HasConversion<string>()
            .HasMaxLength(32);

        entity.Property(p => p.Position)
            .IsRequired()
            .HasDefaultValue(0);

        entity.Property(p => p.IsActive)
            .IsRequired()
            .HasDefaultValue(true);

        entity.Property(p => p.IsRequired)
            .IsRequired()
            .HasDefaultValue(false);

        entity.Property(p => p.IsLocked)
            .IsRequired()
            .HasDefaultValue(false);

        entity.Property(p => p.ComponentTypeId)
            .IsRequired(false);

        entity.Property(p => p.SourceNodeTypePropertyId)
            .IsRequired(false);

        entity.Property(p => p.DefaultValue)
            .HasMaxLength(10000);

        entity.Property(p => p.AllowedValues)
            .HasMaxLength(10000);

        // NodeTypeId is a string foreign key, capped at 100 characters.
        entity.Property(p => p.NodeTypeId)
            .HasMaxLength(100);

        // Relationships
        entity.HasOne(p => p.Node)
            .WithMany(n => n.Properties)
            .HasForeignKey(p => p.NodeId)
            .HasConstraintName("fk_Node_Properties")
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting the referenced source property sets this column to null instead of removing the
        // rows that point to it; this relationship has no inverse collection.
        entity.HasOne(p => p.SourceNodeTypeProperty)
            .WithMany()
            .HasForeignKey(p => p.SourceNodeTypePropertyId)
            .HasConstraintName("fk_SourceNodeTypeProperty_Properties")
            .OnDelete(DeleteBehavior.SetNull);

        // Each owner relationship cascades: deleting an Edge, NodeType or EdgeType, like a Node
        // above, deletes its properties too.
        entity.HasOne(p => p.Edge)
            .WithMany(e => e.EdgeProperties)
            .HasForeignKey(p => p.EdgeId)
            .HasConstraintName("fk_Edge_Properties")
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.NodeType)
            .WithMany(nt => nt.NodeTypeProperties)
            .HasForeignKey(p => p.NodeTypeId)
            .HasConstraintName("fk_NodeType_Properties")
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.EdgeType)
            .WithMany(et => et.EdgeTypeProperties)
            .HasForeignKey(p => p.EdgeTypeId)
            .HasConstraintName("fk_EdgeType_Properties")
            .OnDelete(DeleteBehavior.Cascade);

        // Indexes
        entity.HasIndex(p => p.Discriminator);
        // These single-column indexes back lookups and joins on each foreign key.
        entity.HasIndex(p => p.NodeId);
        entity.HasIndex(p => p.EdgeId);
        entity.HasIndex(p => p.NodeTypeId);
        entity.HasIndex(p => p.EdgeTypeId);
        entity.HasIndex(p => p.SourceNodeTypePropertyId);

        // Unique constraints: only one Property per owner and Name
        entity.HasIndex(p => new { p.NodeId, p.Name })
            .IsUnique();

        // Names are unique per owner; on PostgreSQL, NULL owner columns never clash, so rows owned
        // by a Node do not collide under this EdgeId index.
        entity.HasIndex(p => new { p.EdgeId, p.Name })
            .IsUnique();

        entity.HasIndex(p => new { p.NodeTypeId, p.Name })
            .IsUnique();

        entity.HasIndex(p => new { p.EdgeTypeId, p.Name })
            .IsUnique();
    }
}
