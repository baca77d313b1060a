using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Domain;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlleRia.Graph.Tests;

/// <summary>
/// The database stand-in that the README's test command starts, reached through the settings.
/// </summary>
public static class GraphDatabase
{
    /// <summary>
    /// Later sources win, so the in-memory overrides take precedence over environment variables.
    /// </summary>
    public static IConfiguration Settings(params (string Key, string Value)[] overrides) =>
        new ConfigurationBuilder()
            .AddEnvironmentVariables()
            .AddInMemoryCollection(overrides.Select(o => new KeyValuePair<string, string?>(o.Key, o.Value)))
            .Build();

    /// <summary>
    /// The "Graph" connection string is read from the settings. UseVector maps pgvector columns.
    /// </summary>
    public static GraphContext NewContext() =>
        new(new DbContextOptionsBuilder<GraphContext>()
            .UseNpgsql(Settings().GetConnectionString("Graph"), o => o.UseVector())
            .Options);

    /// <summary>Runs the migrations up to a target; "0" runs every Down.</summary>
    public static async Task MigrateAsync(string? target = null)
    {
        await using var context = NewContext();
        // A null target migrates to the latest migration. "0" reverts every migration.
        await context.GetService<IMigrator>().MigrateAsync(target);
    }

    /// <summary>Drops the schema with the migration's Down, then builds it again.</summary>
    public static async Task ResetAsync()
    {
        // Reverting everything before migrating makes each Down run, then each Up.
        await MigrateAsync("0");
        await MigrateAsync();
    }

    /// <summary>Migrates and seeds the database, then gives a fresh context.</summary>
    public static async Task<GraphContext> SeededContextAsync()
    {
        // Seeding uses its own context, which is disposed before a fresh one is returned, so the
        // caller starts with an empty change tracker.
        await using (var context = NewContext())
        {
            await context.Database.MigrateAsync();
            await new NodeTypeSeeder(context, NullLogger<NodeTypeSeeder>.Instance).SeedAsync();
        }

        return NewContext();
    }

    /// <summary>Adds a node of a seeded type, with its properties.</summary>
    public static Node AddNode(this GraphContext context, string name, string typeId, params (string Key, string Value)[] properties)
    {
        var node = new Node { Name = name, TypeId = typeId };
        foreach (var (key, value) in properties)
        {
            node[key] = value;
        }

        context.Nodes.Add(node);
        return node;
    }

    /// <summary>Joins two nodes by an edge.</summary>
    public static Edge Link(this GraphContext context, Node source, string label, Node target, double weight = 0)
    {
        var edge = new Edge { SourceId = source.Id, TargetId = target.Id, Label = label, Weight = weight };
        context.Edges.Add(edge);
        return edge;
    }
}

/// <summary>
/// The caller's current user, as a host hands it in.
/// </summary>
public record TestUser(Guid Id, string? Name = "Tester", string? Email = "tester@example.org") : ICurrentUser;
