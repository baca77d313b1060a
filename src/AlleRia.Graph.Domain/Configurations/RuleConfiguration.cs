/*
 * Maps the Rule entity onto the Rules table for EF Core. It sets column lengths, required columns
 * and database defaults, and a self-referencing parent/child tree whose parents cannot be deleted
 * while children reference them. It also adds an optional Property link that is nulled when that
 * Property is deleted, plus lookup indexes.
 */
using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="Rule"/> entity in the AlleRia.Graph.Domain namespace.
/// </summary>
public class RuleConfiguration : IEntityTypeConfiguration<Rule>
{
    public void Configure(EntityTypeBuilder<Rule> entity)
    {
        entity.ToTable("Rules");

        // Primary key
        entity.HasKey(r => r.Id);

        // Properties
        entity.Property(r => r.Name)
            .IsRequired()
            .HasMaxLength(200);

        entity.Property(r => r.IsActive)
            .IsRequired()
            .HasDefaultValue(true);

        entity.Property(r => r.ScopeId)
            .IsRequired();

        entity.Property(r => r.RuleTypeId)
            .IsRequired();

        entity.Property(r => r.Expression)
            .HasMaxLength(4000);

        entity.Property(r => r.Message)
            .HasMaxLength(1000);

        // HasSentinel(1) makes EF treat a Severity of 1 as unset, so it is left out of the INSERT
        // and the database default of 1 fills it; any other value is written as given.
        entity.Property(r => r.Severity)
            .IsRequired()
            .HasDefaultValue(1)
            .HasSentinel(1);

        // Order needs no sentinel because the int default 0 is already EF's unset value and
        // matches the database default.
        entity.Property(r => r.Order)
            .IsRequired()
            .HasDefaultValue(0);

        entity.Property(r => r.CreatedAt)
            .IsRequired();

        entity.Property(r => r.ModifiedAt)
            .IsRequired();

        // Self-referencing parent-child relationship
        entity.HasOne(r => r.Parent)
            .WithMany(r => r.Children)
            .HasForeignKey(r => r.ParentId)
            .HasConstraintName("fk_Rule_Parent")
            .OnDelete(DeleteBehavior.Restrict);

        // Relationship to Property
        entity.HasOne(r => r.Property)
            .WithMany()
            .HasForeignKey(r => r.PropertyId)
            .HasConstraintName("fk_Rule_Property")
            .OnDelete(DeleteBehavior.SetNull);

        // Indexes
        entity.HasIndex(r => r.ParentId);
        entity.HasIndex(r => r.PropertyId);
        entity.HasIndex(r => r.ScopeId);
        entity.HasIndex(r => r.RuleTypeId);
        entity.HasIndex(r => r.TargetTypeId);
        entity.HasIndex(r => r.IsActive);
        // Indexing ScopeId together with Order lets the rules of one scope be read already sorted
        // by Order.
        entity.HasIndex(r => new { r.ScopeId, r.Order });
    }
}
