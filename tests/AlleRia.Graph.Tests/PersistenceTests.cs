/*
 * Integration tests that run against a database through the GraphDatabase helper. They migrate the
 * Graph schema down and up, run NodeTypeSeeder twice, and save nodes, edges, properties and a rule
 * in one context before reading them back in fresh contexts. A new context starts with no tracked
 * entities, so each read checks stored rows rather than objects already in memory.
 */
using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;

namespace AlleRia.Graph.Tests;

public class PersistenceTests
{
    /// <summary>
    /// These are the tables the migrations are expected to own in the Graph schema; any other table
    /// in that schema is filtered out before comparing.
    /// </summary>
    private static readonly string[] Tables = ["NodeTypes", "EdgeTypes", "Nodes", "Edges", "Properties", "PropertyVectors", "Rules"];

    private static async Task<List<string>> GraphTablesAsync()
    {
        await using var context = GraphDatabase.NewContext();
        // EF Core maps a raw query for a scalar type to a column named Value, which is why the
        // alias is quoted; the schema filter keeps out tables from other schemas.
        return await context.Database
            .SqlQueryRaw<string>("""SELECT table_name AS "Value" FROM information_schema.tables WHERE table_schema = 'Graph'""")
            .ToListAsync();
    }

    [Fact]
    public async Task MigrationUpBuildsTheSchemaAndDownDropsIt()
    {
        await GraphDatabase.ResetAsync();
        // Both sides are ordered, so the comparison ignores the order in which information_schema
        // lists tables.
        Assert.Equal(Tables.Order(), (await GraphTablesAsync()).Where(Tables.Contains).Order());

        // EF Core treats target "0" as the state before the first migration, so none of the graph
        // tables may remain after this call.
        await GraphDatabase.MigrateAsync("0");
        Assert.Empty((await GraphTablesAsync()).Where(Tables.Contains));

        await using (var context = GraphDatabase.NewContext())
        {
            // Reapplies all migrations so the database ends with the full schema, and checks that
            // none are left pending.
            await context.Database.MigrateAsync();
            Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        }
    }

    [Fact]
    public async Task SeederAddsSystemTypesAndSuperAdminOnce()
    {
        await GraphDatabase.ResetAsync();
        await using var context = GraphDatabase.NewContext();
        var seeder = new NodeTypeSeeder(context, NullLogger<NodeTypeSeeder>.Instance);

        await seeder.SeedAsync();
        // The second call must add nothing; the exact counts of three edge types and four nodes
        // below would grow if it did.
        await seeder.SeedAsync();

        await using var check = GraphDatabase.NewContext();
        var types = await check.NodeTypes.Include(t => t.EdgeTypes).OrderBy(t => t.Id).ToListAsync();
        // Each seeded type's Id is the Name of its NodeTypes entry, so the sorted ids must equal
        // the sorted names.
        Assert.Equal(NodeTypes.List.Select(t => t.Name).Order(), types.Select(t => t.Id));
        Assert.True(types.Single(t => t.Id == "User").IsRoot);
        Assert.True(types.Single(t => t.Id == "Threads").IsHeader);
        Assert.Equal(
            new[] { "Threads", "Workitems", "Workspaces" },
            types.Single(t => t.Id == "User").EdgeTypes.Where(e => e.Label == "has.header").Select(e => e.TargetId).Order());
        Assert.Equal(3, await check.EdgeTypes.CountAsync());

        // Weight orders the super admin's header edges; the target nodes' names, such as Work
        // Items, differ from their type ids.
        var headers = await check.Edges.Where(e => e.SourceId == Users.SuperAdminId && e.Label == "has.header")
            .OrderBy(e => e.Weight).Select(e => e.Target!.Name).ToListAsync();
        Assert.Equal(new[] { "Workspaces", "Work Items", "Threads" }, headers);
        Assert.Equal(4, await check.Nodes.CountAsync());
    }

    [Fact]
    public async Task NodesAndEdgesKeepTheirPropertiesAcrossContexts()
    {
        var owner = Guid.NewGuid();
        var rule = Guid.NewGuid();
        Node node;
        Edge edge;
        await using (var context = await GraphDatabase.SeededContextAsync())
        {
            // AddNode takes a name, a type id and initial name/value pairs; the Set calls below
            // store values of several CLR types that Get<T> must convert back after the round
            // trip.
            node = context.AddNode("Budget", "Workspaces", ("Title", "Q3 budget"));
            node.Set("Owner", owner);
            node.Set("Priority", DayOfWeek.Friday);
            node.Set("Embedding", new[] { 0.5f, 1.5f });
            node.Set("Amount", 12.5);
            node.Set("Position", "3");
            node.Set("Kind", NodeKinds.Default);
            // The indexer matches names without regard to case, so this overwrites Title rather
            // than adding a second property.
            node["title"] = "Q4 budget";
            // The indexer must read this inactive property as null, and a later write through the
            // indexer must make Draft read as the new value.
            node.Properties.Add(new NodeProperty { Name = "Draft", Value = "old", IsActive = false });
            // Severity is assigned from RuleSeverity.Info and later read back as its numeric
            // Value, which checks that the rule row survives the save.
            context.Set<Rule>().Add(new Rule { Id = rule, Name = "Info", Severity = RuleSeverity.Info, ScopeId = 1, RuleTypeId = 1 });
            var header = await context.Nodes.SingleAsync(n => n.Id == Users.WorkspacesHeaderId);
            edge = context.Link(header, "has.child", node);
            edge.Properties = new() { ["Role"] = "primary" };
            // The second assignment uses role in lower case; since two stored rows are expected,
            // it updates Role in place instead of adding a duplicate.
            edge.Properties = new() { ["role"] = "secondary", ["Since"] = "2026" };
            await context.SaveChangesAsync();
        }

        await using var read = GraphDatabase.NewContext();
        var back = await read.Nodes.Include(n => n.Properties).SingleAsync(n => n.Id == node.Id);
        Assert.All(back.Properties, p => Assert.IsType<NodeProperty>(p));
        Assert.Equal("Q4 budget", back["TITLE"]);
        Assert.Equal(owner, back.Get<Guid>("Owner"));
        Assert.Equal(owner, back.Get<Guid?>("owner"));
        Assert.Equal(DayOfWeek.Friday, back.Get<DayOfWeek>("Priority"));
        Assert.Equal(new[] { 0.5f, 1.5f }, back.Get<float[]>("Embedding"));
        Assert.Equal(12.5, back.Get<double>("Amount"));
        // Stored text converts on read: Position was set as the string 3 and comes back as an int.
        Assert.Equal(3, back.Get<int>("Position"));
        // Name reads the name that was passed to AddNode.
        Assert.Equal("Budget", back.Get<string>("Name"));
        Assert.Equal(NodeKinds.Default, back.Get<NodeKinds?>("Kind"));
        // An absent name gives an empty string when read as string and null when read as a
        // nullable type, and TryGetValue reports false for it.
        Assert.Equal(string.Empty, back.Get<string>("Missing"));
        Assert.Null(back.Get<int?>("Missing"));
        Assert.True(back.TryGetValue("Title", out var title));
        Assert.Equal("Q4 budget", title);
        Assert.False(back.TryGetValue("Missing", out _));
        Assert.Null(back["Draft"]);
        back["Draft"] = "new";
        Assert.Equal("new", back["Draft"]);
        Assert.Equal(RuleSeverity.Info.Value, (await read.Set<Rule>().SingleAsync(r => r.Id == rule)).Severity);

        var backEdge = await read.Edges.Include(e => e.EdgeProperties).SingleAsync(e => e.Id == edge.Id);
        Assert.All(backEdge.EdgeProperties, p => Assert.IsType<EdgeProperty>(p));
        Assert.Equal("secondary", backEdge.Properties["ROLE"]);
        Assert.Equal("2026", backEdge.Properties["Since"]);
        Assert.Equal(2, backEdge.EdgeProperties.Count);

        // Changes made on entities loaded by the read context must persist: a new property, an
        // added edge property, an edge added through OutgoingEdges, and a child added through
        // Children whose ParentId is never set by hand.
        back["Reviewer"] = "Ann";
        backEdge.Properties = new() { ["Extra"] = "1" };
        var added = new Edge { SourceId = back.Id, TargetId = Users.ThreadsHeaderId, Label = "belongs.to" };
        back.OutgoingEdges.Add(added);
        var child = new Node { Name = "Tide Gauge East", TypeId = NodeTypes.Workspaces.Name };
        back.Children.Add(child);
        await read.SaveChangesAsync();
        await using var again = GraphDatabase.NewContext();
        Assert.Equal(back.Id, (await again.Edges.SingleAsync(e => e.Id == added.Id)).SourceId);
        Assert.Equal(back.Id, (await again.Nodes.SingleAsync(n => n.Id == child.Id)).ParentId);
        Assert.Equal("Ann", (await again.Nodes.Include(n => n.Properties).SingleAsync(n => n.Id == node.Id))["Reviewer"]);
        // A count of three (role, Since and Extra) shows that assigning Properties adds or updates
        // keys and keeps the ones the new dictionary leaves out.
        Assert.Equal(3, (await again.Edges.Include(e => e.EdgeProperties).SingleAsync(e => e.Id == edge.Id)).Properties.Count);
    }
}
