/*
 * Runs the embedding providers, the embedding and vector search services, and the language model
 * providers against live model servers and the PostgreSQL database named in the settings. Failure
 * cases override one setting to name a missing model or an address with no server.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using ExecutionContext = AlleRia.TinyTools.ExecutionContext;

namespace AlleRia.Graph.Tests;

public class ModelTests
{
    /// <summary>
    /// An address where no model server is expected to answer, so providers pointed at it fail.
    /// </summary>
    private const string NoServer = "http://127.0.0.1:9";
    private static readonly HttpClient Http = new();

    /// <summary>
    /// The pairs override environment values, because Settings adds the in-memory source after the
    /// environment variables.
    /// </summary>
    private static LMStudioEmbeddingProvider LMStudio(params (string, string)[] settings) =>
        new(Http, NullLogger<LMStudioEmbeddingProvider>.Instance, GraphDatabase.Settings(settings));

    private static OllamaEmbeddingProvider Ollama(params (string, string)[] settings) =>
        new(Http, NullLogger<OllamaEmbeddingProvider>.Instance, GraphDatabase.Settings(settings));

    private static EmbeddingService Embeddings(GraphContext context) =>
        new(context, LMStudio(), NullLogger<EmbeddingService>.Instance);

    /// <summary>
    /// Takes the dot product without dividing by the norms, so it equals the cosine only when both
    /// vectors have unit length.
    /// </summary>
    private static double Cosine(float[] a, float[] b) => a.Zip(b, (x, y) => (double)x * y).Sum();

    [Fact]
    public async Task EmbeddingProvidersEmbedTextAndKnowTheirModel()
    {
        IEmbeddingProvider[] providers = [LMStudio(), Ollama()];
        foreach (var provider in providers)
        {
            var graph = await provider.EmbedAsync("graph nodes and edges");
            Assert.Equal(768, graph.Length);
            Assert.Equal(graph, await provider.EmbedAsync("graph nodes and edges"));
            // Related wording must score closer to the text than unrelated wording does.
            Assert.True(Cosine(graph, await provider.EmbedAsync("nodes of a graph")) > Cosine(graph, await provider.EmbedAsync("lunch menu today")));
            await Assert.ThrowsAsync<ArgumentException>(() => provider.EmbedAsync(" "));
            Assert.True(await provider.IsModelLoadedAsync());
        }

        // A configured model id the server doesn't report and an unreachable server both give
        // false rather than throwing.
        Assert.False(await LMStudio(("AI:LMStudio:EmbeddingModelId", "other-model")).IsModelLoadedAsync());
        Assert.False(await Ollama(("AI:Ollama:EmbeddingModelId", "other-model")).IsModelLoadedAsync());
        Assert.False(await LMStudio(("AI:LMStudio:BaseUrl", NoServer)).IsModelLoadedAsync());
        Assert.False(await Ollama(("AI:Ollama:BaseUrl", NoServer)).IsModelLoadedAsync());
    }

    [Fact]
    public async Task EmbeddingServiceStoresReplacesAndChunksVectors()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        // Body is "lorem ipsum dolor" 300 times joined by spaces, 300 × 17 + 299 = 5399
        // characters, so chunks of at most 2000 characters take three.
        var node = context.AddNode("Notes", "Workspaces", ("Summary", "quarterly budget review"), ("Body", string.Join(' ', Enumerable.Repeat("lorem ipsum dolor", 300))), ("Empty", ""));
        await context.SaveChangesAsync();
        var service = Embeddings(context);
        Property Prop(string name) => node.Properties.Single(p => p.Name == name);
        Task<List<PropertyVector>> VectorsAsync(string name)
        {
            var id = Prop(name).Id;
            return context.PropertyVectors.Where(v => v.PropertyId == id).OrderBy(v => v.ChunkIndex).ToListAsync();
        }

        var vector = await service.EmbedPropertyAsync(Prop("Summary"));
        Assert.NotNull(vector);
        Assert.Equal(("lmstudio", "quarterly budget review", 768), (vector.Provider, vector.TextSnapshot, vector.Embedding.Length));
        // Text short enough for one vector leaves ChunkIndex null.
        Assert.Null(vector.ChunkIndex);

        Prop("Summary").Value = "annual budget review";
        await service.UpdatePropertyEmbeddingAsync(Prop("Summary"));
        // The update replaces the stored vector instead of adding a second one beside it.
        Assert.Equal("annual budget review", Assert.Single(await VectorsAsync("Summary")).TextSnapshot);

        var first = await service.EmbedPropertyAsync(Prop("Body"));
        var chunks = await VectorsAsync("Body");
        Assert.Equal(0, first!.ChunkIndex);
        Assert.Equal(3, chunks.Count);
        Assert.All(chunks, c => Assert.True(c.TotalChunks == 3 && c.TextSnapshot!.Length <= 2000));
        // Joining the snapshots with single spaces gives back the value, so chunks break at spaces
        // and lose no words.
        Assert.Equal(Prop("Body").Value, string.Join(' ', chunks.Select(c => c.TextSnapshot)));

        Assert.Null(await service.EmbedPropertyAsync(Prop("Empty")));
        // With Empty skipped, two properties are embedded, and Body counts once despite its three
        // chunks.
        Assert.Equal(2, await service.BatchEmbedPropertiesAsync(node.Properties, batchSize: 2));
        var unsaved = new NodeProperty { Name = "Unsaved", Value = "never stored" };
        // A property never saved to the database is expected to be skipped, leaving only Summary.
        Assert.Equal(1, await service.BatchEmbedPropertiesAsync([unsaved, Prop("Summary")]));
    }

    [Fact]
    public async Task VectorSearchReturnsNearestFirstWithinLimitsAndOwnerKind()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        // A fresh token in every text keeps these vectors nearest to the query even if vectors
        // from earlier runs remain, since seeding doesn't reset the database.
        var topic = Guid.NewGuid().ToString("N");
        var node = context.AddNode("Zoo", "Workspaces", ("Animals", $"{topic} zebra giraffe"), ("Plants", $"{topic} fern moss"));
        // A self-loop gives the node an edge that can hold an edge property for the owner-kind
        // search.
        var edge = context.Link(node, "has.child", node);
        edge.Properties = new() { ["Note"] = $"{topic} zebra stripes" };
        await context.SaveChangesAsync();
        var embeddings = Embeddings(context);
        await embeddings.BatchEmbedPropertiesAsync(node.Properties.Concat(edge.EdgeProperties));
        var search = new VectorSearchService(context, NullLogger<VectorSearchService>.Instance);
        var query = await LMStudio().EmbedAsync($"{topic} zebra giraffe");

        var nearest = await search.SearchAsync(query, limit: 3);
        // Animals matches the query text exactly, Note shares "zebra" with it, and Plants shares
        // only the token, so results come nearest first.
        Assert.Equal(new[] { "Animals", "Note", "Plants" }, nearest.Select(r => r.Property!.Name));
        Assert.True(nearest[0].Distance < 1e-4 && nearest[1].Distance < nearest[2].Distance);
        Assert.Equal(2, (await search.SearchAsync(query, limit: 2)).Count);
        Assert.All(await search.SearchAsync(query, distanceThreshold: nearest[1].Distance), r => Assert.True(r.Distance <= nearest[1].Distance));
        // The threshold keeps a distance equal to it, so the two nearest results remain.
        Assert.Equal(2, (await search.SearchAsync(query, distanceThreshold: nearest[1].Distance)).Count);

        var onEdges = await search.SearchByDiscriminatorAsync(query, EntityTypes.Edge, limit: 1);
        Assert.IsType<EdgeProperty>(Assert.Single(onEdges).Property);
        Assert.Equal("Note", onEdges[0].Property!.Name);
        await Assert.ThrowsAsync<ArgumentException>(() => search.SearchAsync(new float[3]));
    }

    [Fact]
    public async Task LanguageModelsAnswerWithTheRagContext()
    {
        var context = new ExecutionContext();
        context.Set("RAGContext", "Apollo is a workspace");
        // Each row pairs a provider factory with the setting key of its model id and the model id
        // the default settings are expected to give.
        foreach (var (create, modelKey, modelId) in new (Func<IConfiguration, ILanguageModelProvider>, string, string)[]
        {
            (c => new LlamaReasoningProvider(Http, NullLogger<LlamaReasoningProvider>.Instance, c), "AI:Llama:ModelId", "llama-3.2-3b-instruct"),
            (c => new QwenCodeProvider(Http, NullLogger<QwenCodeProvider>.Instance, c), "AI:Qwen:ModelId", "qwen3-coder-38b-instruct"),
        })
        {
            var provider = create(GraphDatabase.Settings());
            var answer = await provider.GenerateAsync("What is Apollo?", context);
            Assert.True(answer.Success, answer.ErrorMessage);
            Assert.Contains("What is Apollo?", answer.Content);
            Assert.Contains("Apollo is a workspace", answer.Content);
            Assert.Equal((modelId, provider.Name), (answer.ModelId, answer.ProviderName));
            Assert.True(answer.TokensUsed > 0);
            // Without a RAG context, the answer is expected to leave out the context section.
            Assert.DoesNotContain("From the context", (await provider.GenerateAsync("What is Apollo?")).Content);
            Assert.True(await provider.IsModelLoadedAsync());
            await Assert.ThrowsAsync<ArgumentException>(() => provider.GenerateAsync(""));

            var unknown = await create(GraphDatabase.Settings((modelKey, "missing-model"))).GenerateAsync("hi");
            Assert.False(unknown.Success);
            Assert.Contains("missing-model", unknown.ErrorMessage);

            // The LMStudio base URL redirects both providers, so this one setting stops either of
            // them.
            var stopped = create(GraphDatabase.Settings(("AI:LMStudio:BaseUrl", NoServer)));
            Assert.False((await stopped.GenerateAsync("hi")).Success);
            Assert.False(await stopped.IsModelLoadedAsync());
        }
    }
}
