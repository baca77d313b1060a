/*
 * Pins DeterministicId to fixed name-based UUIDs and shows which differences in names change an id
 * and which are ignored.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Identity;

namespace AlleRia.Graph.Tests;

public class DeterministicIdTests
{
    private static readonly Guid DnsNamespace = new("6ba7b810-9dad-11d1-80b4-00c04fd430c8");

    [Fact]
    public void CreateGivesTheRfc4122NameBasedUuid()
    {
        // This fixed expected value stops matching if the byte order written into the hash or the
        // version and variant bits ever change.
        Assert.Equal(new Guid("886313e1-3b8a-5372-9b90-0c9aee199e5d"), DeterministicId.Create(DnsNamespace, "python.org"));
        Assert.Equal(DeterministicId.Create(DnsNamespace, "python.org"), NodeTypes.GenerateGuidV5(DnsNamespace, "python.org"));
        Assert.NotEqual(DeterministicId.Create(DnsNamespace, "python.org"), DeterministicId.Create(DeterministicId.RootNamespace, "python.org"));
    }

    [Fact]
    public void IdsDependOnlyOnCanonicalNames()
    {
        // Case and surrounding spaces are ignored, so "User" and "  user " give the same id.
        Assert.Equal(DeterministicId.NodeTypeGuidFromName("User"), DeterministicId.NodeTypeGuidFromName("  user "));
        Assert.Equal(NodeTypes.User.Id, DeterministicId.NodeTypeGuidFromName("user"));
        Assert.Equal(DeterministicId.NodePropertyId("Task", "Title"), DeterministicId.NodePropertyId("task", "TITLE"));
        Assert.NotEqual(DeterministicId.NodePropertyId("Task", "Title"), DeterministicId.NodePropertyId("Project", "Title"));
        // Swapping the source and target types, or the source and target ids, gives a different
        // id.
        Assert.NotEqual(DeterministicId.EdgeTypeId("Task", "Project", "out", "has.child"), DeterministicId.EdgeTypeId("Project", "Task", "out", "has.child"));
        Assert.Equal(DeterministicId.NodeId("Graph", "Alpha"), DeterministicId.NodeId("graph", " ALPHA"));
        Assert.NotEqual(DeterministicId.EdgeId("a", "b"), DeterministicId.EdgeId("b", "a"));
    }
}
