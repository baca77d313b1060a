using AlleRia.Graph.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AlleRia.Graph.Domain.Configurations;

/// <summary>
/// Entity Framework Core configuration for the <see cref="PropertyVector"/> entity in the AlleRia.Graph.Domain namespace.
/// Configures pgvector column type and IVFFlat index for cosine similarity search.
/// </summary>
public class PropertyVectorConfiguration : IEntityTypeConfiguration<PropertyVector>
{
    public void Configure(EntityTypeBuilder<PropertyVector> entity)
    {
        entity.ToTable("PropertyVectors");

        // Primary key
        entity.HasKey(pv => pv.Id);

        // Properties
        entity.Property(pv => pv.PropertyId)
            .IsRequired();

        entity.Property(pv => pv.Provider)
            .IsRequired()
            .HasMaxLength(100);

        entity.Property(pv => pv.ModelId)
            .IsRequired()
            .HasMaxLength(200);

        entity.Property(pv => pv.ModelVersion)
            .HasMaxLength(100);

        entity.Property(pv => pv.Quantization)
            .HasMaxLength(50);

        entity.Property(pv => pv.TextSnapshot)
            .HasMaxLength(10000);

        // Vector property for pgvector storage (768 dimensions)
        entity.Property(pv => pv.Embedding)
            .IsRequired()
            .HasColumnType("vector(768)");

        entity.Property(pv => pv.CreatedAt)
            .IsRequired();

        entity.Property(pv => pv.UpdatedAt)
            .IsRequired();

        // Relationship to Property
        entity.HasOne(pv => pv.Property)
            .WithMany(p => p.Vectors)
            .HasForeignKey(pv => pv.PropertyId)
            .HasConstraintName("fk_Property_PropertyVectors")
            .OnDelete(DeleteBehavior.Cascade);

        // Index on PropertyId for faster lookups
        entity.HasIndex(pv => pv.PropertyId);

        // IVFFlat index for cosine similarity search
        entity.HasIndex(pv => pv.Embedding)
            .HasAnnotation("Npgsql:IndexMethod", "ivfflat")
            .HasAnnotation("Npgsql:IndexOperators", new[] { "vector_cosine_ops" });
    }
}
