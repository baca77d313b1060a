/*
 * Tests the per-user graph services against a seeded in-memory GraphContext. UserContextService is
 * checked for root listing, child lookup and depth-limited expansion, and UserStateService for
 * building, refreshing, adding to and snapshotting a user's state. Each test seeds its own context
 * and builds services through the two factory helpers, so one service instance carries its user
 * and context through a test. Most tests first call AddTreeAsync, which adds a small tree with a
 * deliberate cycle.
 */
using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Models;
using AlleRia.Graph.Domain;
using AlleRia.Graph.Domain.Entities;
using AlleRia.Graph.Domain.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace AlleRia.Graph.Tests;

public class UserTests
{
    /// <summary>
    /// Builds a context service that acts as the given user id; the null logger keeps output quiet,
    /// and the id need not exist in the graph.
    /// </summary>
    private static UserContextService ContextService(GraphContext context, Guid userId) =>
        new(new TestUser(userId), context, NullLogger<UserContextService>.Instance);

    private static UserStateService StateService(GraphContext context, Guid userId) =>
        new(new TestUser(userId), context, NullLogger<UserStateService>.Instance);

    /// <summary>A user with a Workspaces header, a project under it that links back to the header, and a thread header.</summary>
    private static async Task<(Node User, Node Header, Node Project, Node Threads)> AddTreeAsync(GraphContext context)
    {
        var user = context.AddNode("Ann", "User", ("Email", "ann@example.org"), ("Title", "Lead"));
        var header = context.AddNode("Workspaces", "Workspaces");
        var threads = context.AddNode("Threads", "Threads");
        var project = context.AddNode("Apollo", "Workitems", ("Phase", "One"));
        context.Link(user, "has.header", threads, weight: 2);
        context.Link(user, "has.header", header, weight: 1);
        context.Link(header, "has.child", project);
        context.Link(project, "has.child", header);
        // Saving here is what lets the services' queries see the new nodes and edges.
        await context.SaveChangesAsync();
        return (user, header, project, threads);
    }

    [Fact]
    public async Task UserContextGivesRootsInWeightOrderWithCapabilities()
    {
        await using var context = await GraphDatabase.SeededContextAsync();

        var response = await ContextService(context, Users.SuperAdminId).GetUserContextAsync();

        Assert.Equal("Super Admin", response.User.Name);
        Assert.Equal(Users.SuperAdminId.Node(), response.User.Id);
        // The seeded super admin has three roots, and only the last two carry a weight entry, read
        // here as 1 and 2.
        Assert.Equal(new[] { "Workspaces", "Work Items", "Threads" }, response.Roots.Select(r => r.Name));
        Assert.Equal(new object[] { 1, 2 }, response.Roots.Skip(1).Select(r => r.Metadata["weight"]));
        Assert.Contains("Expand", response.Capabilities);

        // A random id matches no user node, so the service builds a stub from the test user: User
        // type, the test email, a leaf with no roots, but the same capabilities.
        var stranger = Guid.NewGuid();
        var stub = await ContextService(context, stranger).GetUserContextAsync();
        Assert.Equal(stranger.Node(), stub.User.Id);
        Assert.Equal(NodeTypes.User.Id, stub.User.TypeId);
        Assert.Equal("tester@example.org", stub.User.Metadata["email"]);
        Assert.True(stub.User.IsLeaf);
        Assert.Empty(stub.Roots);
        Assert.Equal(response.Capabilities, stub.Capabilities);
    }

    [Fact]
    public async Task ChildrenFollowOutgoingEdgesByLabelAndWeight()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        var (user, header, project, threads) = await AddTreeAsync(context);
        var service = ContextService(context, user.Id);

        var all = await service.GetChildrenAsync(user.Id.Node());
        // Workspaces (weight 1) comes before Threads (weight 2) even though Threads was linked
        // first. Children are at depth 1 under the queried node.
        Assert.Equal(new[] { header.Id.Node(), threads.Id.Node() }, all.Select(c => c.Id));
        Assert.Equal("Workspaces", all[0].TypeName);
        Assert.Equal(1, all[0].Depth);

        var children = await service.GetChildrenAsync(header.Id.Node(), ["has.child"]);
        // Metadata keys come back lower-cased: the "Phase" property is read as "phase".
        Assert.Equal("One", Assert.Single(children).Metadata["phase"]);
        Assert.Empty(await service.GetChildrenAsync(user.Id.Node(), ["has.child"]));
        // A key of the edge kind, or a node key with no id, yields an empty list and no exception.
        Assert.Empty(await service.GetChildrenAsync(new NodeKey(EntityTypes.Edge, user.Id)));
        Assert.Empty(await service.GetChildrenAsync(new NodeKey(EntityTypes.Node, null)));
    }

    [Fact]
    public async Task ExpansionFollowsDepthTypesAndWarnsOnCycles()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        var (user, header, project, threads) = await AddTreeAsync(context);
        var service = ContextService(context, Users.SuperAdminId);

        // At depth 1, Workspaces reports HasChildren but has no expanded children, while Threads
        // is a leaf. TotalItems is 3: the root plus its two children.
        var shallow = await service.ExpandUserContextAsync(user.Id, depth: 1);
        Assert.Equal(new[] { "Workspaces", "Threads" }, shallow.Root.Children.Select(c => c.Name));
        Assert.True(shallow.Root.Children[0].HasChildren);
        Assert.Empty(shallow.Root.Children[0].Children);
        Assert.True(shallow.Root.Children[1].IsLeaf);
        Assert.Equal(1, shallow.ActualDepth);
        Assert.Equal(3, shallow.TotalItems);

        // At depth 3 the walk goes user, Workspaces, Apollo, and then Apollo's edge back to
        // Workspaces hits a node already on the path. That edge becomes one warning and no node,
        // so ActualDepth stops at 2 and TotalItems is 4.
        var deep = await service.ExpandUserContextAsync(user.Id, depth: 3);
        Assert.Equal("Apollo", Assert.Single(deep.Root.Children[0].Children).Name);
        Assert.Equal($"Circular reference detected: Workspaces (ID: {header.Id})", Assert.Single(deep.Warnings));
        Assert.Equal(2, deep.ActualDepth);
        Assert.Equal(4, deep.TotalItems);
        Assert.Equal(1, deep.Metrics["warnings"]);
        Assert.Equal(3, deep.Metrics["requestedDepth"]);

        // The filter "workspaces" matches the Workspaces type despite the case difference. Apollo,
        // a Workitems node, is dropped, which leaves Workspaces with no children and drops
        // Threads.
        var filtered = await service.ExpandUserContextAsync(user.Id, depth: 3, typeFilter: ["workspaces"]);
        Assert.Equal("Workspaces", Assert.Single(filtered.Root.Children).Name);
        Assert.Empty(filtered.Root.Children[0].Children);

        // Apollo is now reachable through both headers, yet no warning is raised. Cycle checks
        // look only at the current path, not at every node already visited, so Apollo shows up
        // under each parent.
        context.Link(threads, "has.child", project);
        await context.SaveChangesAsync();
        var shared = await service.ExpandUserContextAsync(user.Id, depth: 2);
        Assert.Empty(shared.Warnings);
        Assert.Equal(new[] { "Apollo", "Apollo" }, shared.Root.Children.Select(c => Assert.Single(c.Children).Name));

        // With no id, expansion starts at the service's own user, the super admin with three
        // roots. An id with no node throws InvalidOperationException.
        var super = await service.ExpandUserContextAsync();
        Assert.Equal(3, super.Root.Children.Count);
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ExpandUserContextAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task UserStateBuildsAndRefreshesFromHeaders()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        var (user, header, _, threads) = await AddTreeAsync(context);
        var service = StateService(context, user.Id);

        // A fresh state holds only the root item, built from the user node with lower-cased
        // metadata keys.
        var state = await service.GetUserStateAsync();
        Assert.Equal(user.Id.Node(), state.Root.Id);
        Assert.Equal("ann@example.org", state.Root.Metadata["email"]);
        Assert.Single(state.Items);

        // Refresh updates the same state object in place. It adds one item per header (3 items in
        // all), indexes each header id to its canonical key, and raises Version to 2.
        var refreshed = await service.RefreshFromWorkItemsAsync();
        Assert.Same(state, refreshed);
        Assert.Equal(3, refreshed.Items.Count);
        Assert.Equal(header.Id.Node().Canonical, refreshed.WorkItemIndex[header.Id]);
        Assert.Equal(threads.Id.Node().Canonical, refreshed.WorkItemIndex[threads.Id]);
        Assert.Equal(2, refreshed.Version);

        await Assert.ThrowsAsync<InvalidOperationException>(() => StateService(context, Guid.NewGuid()).GetUserStateAsync());
    }

    [Fact]
    public async Task SyntheticEdgesAndEvidenceAreNotDuplicated()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        var service = StateService(context, Users.SuperAdminId);
        var item = Users.SuperAdminId.Node().Canonical;
        var property = Guid.NewGuid();

        // Edges that repeat the same item, target and label are ignored, so the first weight of 1
        // stays and the later 5 is dropped. Leaving out the weight gives 0.
        await service.AddSyntheticEdgeAsync(item, "Node:x", "groups", 1);
        await service.AddSyntheticEdgeAsync(item, "Node:x", "groups", 5);
        await service.AddSyntheticEdgeAsync(item, "Node:x", "tags");
        // Evidence for a property already present replaces the earlier score: 0.9 takes the place
        // of 0.2 and stays ahead of the 0.5 entry.
        await service.AttachEvidenceAsync(item, new Evidence { PropertyId = property, Score = 0.2 });
        await service.AttachEvidenceAsync(item, new Evidence { PropertyId = property, Score = 0.9 });
        await service.AttachEvidenceAsync(item, new Evidence { PropertyId = Guid.NewGuid(), Score = 0.5 });

        var state = await service.GetUserStateAsync();
        Assert.Equal(new[] { ("groups", 1.0), ("tags", 0.0) }, state.SyntheticEdges.Select(e => (e.Label, e.Weight)));
        Assert.Equal(new[] { 0.9, 0.5 }, state.EvidenceMap[item].Select(e => e.Score));
    }

    [Fact]
    public async Task SnapshotsAreRedactedAndImportedOnlyByTheirUser()
    {
        await using var context = await GraphDatabase.SeededContextAsync();
        var (user, header, _, _) = await AddTreeAsync(context);
        var service = StateService(context, user.Id);
        // The header item only exists after refresh. Its IsModified flag is set next so the import
        // can be shown to keep it.
        var headerKey = header.Id.Node().Canonical;
        (await service.RefreshFromWorkItemsAsync()).Items[headerKey].IsModified = true;
        await service.AddSyntheticEdgeAsync(user.Id.Node().Canonical, "Node:x", "groups");
        await service.AttachEvidenceAsync(headerKey, new Evidence { PropertyId = Guid.NewGuid(), Score = 0.7 });

        // A sanitized export replaces the email value with "[REDACTED]" but keeps title. The
        // unsanitized export that follows still has the real email, so sanitizing leaves the live
        // state untouched.
        var snapshot = await service.ExportSnapshotAsync(sanitize: true);
        var rootMetadata = (Dictionary<string, object>)((Dictionary<string, object>)snapshot.Items[snapshot.RootNodeKey])["Metadata"];
        Assert.Equal("[REDACTED]", rootMetadata["email"]);
        Assert.Equal("Lead", rootMetadata["title"]);
        Assert.Equal(3, snapshot.Metadata["itemCount"]);
        Assert.Equal("ann@example.org", ((Dictionary<string, object>)((Dictionary<string, object>)(await service.ExportSnapshotAsync(false)).Items[snapshot.RootNodeKey])["Metadata"])["email"]);

        // A fresh service for the same user imports the redacted values as they are, together with
        // items, edges, evidence, the index and the modified flag.
        var restored = StateService(context, user.Id);
        await restored.ImportSnapshotAsync(snapshot);
        var state = await restored.GetUserStateAsync();
        Assert.Equal(user.Id.Node(), state.Root.Id);
        Assert.Equal(3, state.Items.Count);
        Assert.Equal("[REDACTED]", state.Root.Metadata["email"]);
        Assert.Equal("groups", Assert.Single(state.SyntheticEdges).Label);
        Assert.Equal(0.7, Assert.Single(state.EvidenceMap[headerKey]).Score);
        Assert.Equal(headerKey, state.WorkItemIndex[header.Id]);
        Assert.True(state.Items[headerKey].IsModified);

        // A snapshot taken for one user can't be imported by a service acting as another user; the
        // attempt throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => StateService(context, Users.SuperAdminId).ImportSnapshotAsync(snapshot));
    }
}
