using AlleRia.Graph.Domain;
using AlleRia.Graph.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlleRia.Graph.Tests;

/// <summary>
/// The database stand-in that the README's test command starts, reached through the settings.
/// </summary>
public static class GraphDatabase
{
    public static IConfiguration Settings { get; } = new ConfigurationBuilder().AddEnvironmentVariables().Build();

    public static GraphContext NewContext() =>
        new(new DbContextOptionsBuilder<GraphContext>()
            .UseNpgsql(Settings.GetConnectionString("Graph"), o => o.UseVector())
            .Options);

    /// <summary>Migrates and seeds the database, then gives a fresh context.</summary>
    public static async Task<GraphContext> SeededContextAsync()
    {
        await using (var context = NewContext())
        {
            await context.Database.MigrateAsync();
            await new NodeTypeSeeder(context, NullLogger<NodeTypeSeeder>.Instance).SeedAsync();
        }

        return NewContext();
    }
}
