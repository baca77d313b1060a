// Runs the library end to end as a back-end host joins it: settings, database, seeding, the user's tree,
// user state, rules, embeddings, vector search and a language model.
using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using ExecutionContext = AlleRia.TinyTools.ExecutionContext;

// Command-line arguments are added after environment variables, so a key given in both takes its
// value from the command line; the connection string is read from "ConnectionStrings:Graph".
var settings = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();
// UseVector lets Npgsql map the pgvector column that PropertyVector's embedding is converted to,
// and "await using" disposes the context when the program ends.
await using var db = new GraphContext(new DbContextOptionsBuilder<GraphContext>()
    .UseNpgsql(settings.GetConnectionString("Graph"), o => o.UseVector())
    .Options);

// 1. Schema and seed.
await db.Database.MigrateAsync();
// Seeding runs only after the migration, because the seeder writes into the tables that the
// migration creates.
await new NodeTypeSeeder(db, NullLogger<NodeTypeSeeder>.Instance).SeedAsync();
Console.WriteLine($"1. Migrated and seeded; node types: {string.Join(", ", await db.NodeTypes.Select(t => t.Id).ToListAsync())}");

// 2. A workspace under the super admin's Workspaces header, then the user's context and tree.
var admin = new SuperAdmin();
// SingleAsync throws unless exactly one node has the super admin's id, so this step depends on
// that node already being in the database.
var adminNode = await db.Nodes.Include(n => n.Properties).SingleAsync(n => n.Id == admin.Id);
// The node is tracked, so the SaveChangesAsync call below stores this change with no further step.
adminNode["Email"] = admin.Email;
// Looking the workspace up by name lets the example run again: a later run finds "Apollo" and
// skips the block, so no second workspace or edge is made.
var workspace = await db.Nodes.Include(n => n.Properties).FirstOrDefaultAsync(n => n.Name == "Apollo");
if (workspace == null)
{
    workspace = new Node { Name = "Apollo", TypeId = NodeTypes.Workspaces.Name };
    workspace["Summary"] = "Graph back end that plans lunar missions";
    workspace["Budget"] = "250000";
    workspace["Status"] = "Active";
    db.Nodes.Add(workspace);
    // Node ids are not generated by the database, so workspace.Id can be read here and used by the
    // edge before anything is saved.
    db.Edges.Add(new Edge { SourceId = Users.WorkspacesHeaderId, TargetId = workspace.Id, Label = "has.child" });
}

// One save outside the if stores the Email change on every run, and on a first run it also stores
// the new workspace and its edge.
await db.SaveChangesAsync();
var users = new UserContextService(admin, db, NullLogger<UserContextService>.Instance);
var context = await users.GetUserContextAsync();
Console.WriteLine($"2. User {context.User.Name}; roots: {string.Join(", ", context.Roots.Select(r => r.Name))}; capabilities: {string.Join(", ", context.Capabilities)}");
// Depth 2 is what lets the loop below print the headers and also each header's children.
var tree = await users.ExpandUserContextAsync(depth: 2);
foreach (var header in tree.Root.Children)
{
    Console.WriteLine($"   {header.Name} ({header.TypeName}): {string.Join(", ", header.Children.Select(c => $"{c.Name} [{string.Join(", ", c.Metadata.Select(m => $"{m.Key}={m.Value}"))}]"))}");
}

Console.WriteLine($"   tree: {tree.TotalItems} items, depth {tree.ActualDepth}");

// 3. User state and a sanitized snapshot.
var states = new UserStateService(admin, db, NullLogger<UserStateService>.Instance);
// The refresh comes before the export, so the snapshot is taken from the refreshed state.
await states.RefreshFromWorkItemsAsync();
var snapshot = await states.ExportSnapshotAsync(sanitize: true);
// Each item and its "Metadata" entry are cast to dictionaries, and the cast throws if they have
// another shape. Every metadata value equal to "[REDACTED]" becomes a "Name.Key" entry.
var redacted = snapshot.Items.Values.Cast<Dictionary<string, object>>()
    .SelectMany(item => ((Dictionary<string, object>)item["Metadata"])
        .Where(m => Equals(m.Value, "[REDACTED]"))
        .Select(m => $"{item["Name"]}.{m.Key}"));
Console.WriteLine($"3. Snapshot: {snapshot.Items.Count} items; redacted: {string.Join(", ", redacted)}");

// 4. Rules on the budget: a Range rule and an Expression rule.
var validation = new RuleValidationService(new RuleEvaluator());
// Both rules test the budget. Range takes "0,1000000" as its bounds, and Cap compares the budget
// with the Cap context variable.
Rule[] rules =
[
    new() { Name = "Range", RuleTypeId = RuleType.Range.Value, Expression = "0,1000000", Severity = RuleSeverity.Error, Message = "{PropertyKey} {Value} is outside {Expression}" },
    new() { Name = "Cap", RuleTypeId = RuleType.Expression.Value, Expression = "Budget <= ${Context.Cap}", Severity = RuleSeverity.Error, Order = 1, Message = "{PropertyKey} {Value} is over the cap" },
];
// On their own terms, 250000 lies inside 0..1000000 and under the cap of 500000, while 2500000 is
// outside both. On a later run the first value comes from the stored property.
foreach (var budget in new[] { workspace["Budget"], "2500000" })
{
    var results = await validation.ValidateAsync(rules, new RuleValidationContext
    {
        PropertyName = "Budget",
        Value = budget,
        AllProperties = new() { ["Budget"] = budget },
        ContextVariables = new() { ["Cap"] = 500000 },
    });
    Console.WriteLine($"4. Budget {budget}: {string.Join("; ", results.Select(r => $"{r.Rule!.Name} {(r.IsValid ? "passed" : "failed: " + r.ErrorMessage)}"))}");
}

// 5. Embeddings and vector search.
using var http = new HttpClient();
var embedder = new LMStudioEmbeddingProvider(http, NullLogger<LMStudioEmbeddingProvider>.Instance, settings);
var embeddings = new EmbeddingService(db, embedder, NullLogger<EmbeddingService>.Instance);
foreach (var property in workspace.Properties)
{
    // The properties of the workspace are embedded one at a time; on a first run they were already
    // saved by the SaveChangesAsync above.
    await embeddings.UpdatePropertyEmbeddingAsync(property);
}

var search = new VectorSearchService(db, NullLogger<VectorSearchService>.Instance);
// The query is embedded by the same provider as the properties, so its vector can be compared with
// theirs; at most three hits come back.
var hits = await search.SearchAsync(await embedder.EmbedAsync("which missions does the graph plan"), limit: 3);
// Reading hits[0] throws if the search returns no hits.
Console.WriteLine($"5. Nearest property: {hits[0].Property!.Name} = \"{hits[0].Property!.Value}\" (distance {hits[0].Distance:F3})");

// 6. A language model answers with the search hits as its RAG context.
var rag = new ExecutionContext();
// Each hit becomes one "Name: Value" line, and the lines go under the "RAGContext" key that
// ExecutionContext names as its example.
rag.Set("RAGContext", string.Join("\n", hits.Select(h => $"{h.Property!.Name}: {h.Property.Value}")));
// The model provider uses the same HttpClient and settings as the embedding provider.
var llama = new LlamaReasoningProvider(http, NullLogger<LlamaReasoningProvider>.Instance, settings);
var reply = await llama.GenerateAsync("Which missions does Apollo plan?", rag);
Console.WriteLine($"6. {reply.ProviderName} ({reply.ModelId}, {reply.TokensUsed} tokens, success {reply.Success}): {reply.Content}");

/// <summary>
/// The host's current user: the seeded super admin.
/// </summary>
internal sealed class SuperAdmin : ICurrentUser
{
    /// <summary>
    /// The id is the seeded super admin's, so this user is the node loaded and updated earlier.
    /// </summary>
    public Guid Id => Users.SuperAdminId;

    public string? Name => "Super Admin";

    public string? Email => "admin@example.org";
}
