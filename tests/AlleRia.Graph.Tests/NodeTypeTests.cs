/*
 * Builds NodeType objects in memory and checks what they derive: the inheritance chain from a type
 * up through its parents, the properties and edge types merged along that chain, the dotted type
 * path, and a content hash that must ignore the icon and whitespace around the description.
 */
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Tests;

public class NodeTypeTests
{
    [Fact]
    public void ChainResolvesPropertiesEdgeTypesAndPath()
    {
        var location = new NodeType { Id = "location", Name = "Location" };
        var district = new NodeType { Id = "district", Name = "District", Parent = location };
        location.Children.Add(district);
        location.NodeTypeProperties.Add(new NodeTypeProperty { Name = "Code", Position = 2 });
        // Runtime is a NodeProperty, and Retired below is inactive; the expected resolved list on
        // district leaves both out and holds only Area then Code.
        location.NodeTypeProperties.Add(new NodeProperty { Name = "Runtime", Position = 0 });
        district.NodeTypeProperties.Add(new NodeTypeProperty { Name = "Area", Position = 1 });
        district.NodeTypeProperties.Add(new NodeTypeProperty { Name = "Retired", Position = 0, IsActive = false });
        location.EdgeTypes.Add(new EdgeType { Label = "has.child", SourceId = "location", TargetId = "district" });
        district.EdgeTypes.Add(new EdgeType { Label = "has.child", SourceId = "district", TargetId = "district" });

        Assert.Equal(new[] { district, location }, district.InheritanceChain);
        Assert.Equal(new[] { "Area", "Code" }, district.ResolvedProperties.Select(p => p.Name));
        // The two has.child edge types, one declared on district and one inherited from location,
        // land in a single label group.
        Assert.Equal(2, Assert.Single(district.ResolvedEdgeTypesByLabel).Count());
        // The ids along the chain join root first with dots, so district under location gives
        // location.district.
        Assert.Equal("location.district", district.FullTypePath);
        Assert.Equal(new[] { district }, location.Descendants);
        Assert.Empty(district.Siblings);
    }

    [Fact]
    public void HashChangesOnlyWhenContentChanges()
    {
        var type = new NodeType { Id = "task", Name = "Task", Description = "A task" };
        var hash = type.ToHash();

        // Padding the description with spaces and setting an icon must leave the hash unchanged,
        // while adding a property or an edge type changes it.
        type.Description = "  A task ";
        type.Icon = "check_box";
        Assert.Equal(hash, type.ToHash());

        type.NodeTypeProperties.Add(new NodeTypeProperty { Name = "Due" });
        var withProperty = type.ToHash();
        Assert.NotEqual(hash, withProperty);

        type.EdgeTypes.Add(new EdgeType { Label = "has.child", SourceId = "task", TargetId = "task" });
        Assert.NotEqual(withProperty, type.ToHash());
    }
}
