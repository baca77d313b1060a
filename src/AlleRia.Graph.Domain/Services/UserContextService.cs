using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Service for retrieving user-specific context and capabilities.
/// Implements the User Root spec: user starting point with available capabilities from DSL.
/// </summary>
public class UserContextService : IUserContextService
{
    private readonly ICurrentUser _currentUser;
    private readonly GraphContext _context;
    private readonly ILogger<UserContextService> _logger;

    public UserContextService(
        ICurrentUser currentUser,
        GraphContext context,
        ILogger<UserContextService> logger)
    {
        _currentUser = currentUser;
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Gets the current user's core node, root headers, and available capabilities.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>User context containing identity, roots, and capabilities</returns>
    public async Task<UserContextResponse> GetUserContextAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting user context for user {UserId}", _currentUser.Id);

        // Get the user's core node (the user node itself)
        var userNode = await _context.Nodes
            .Include(n => n.Properties)
            .Include(n => n.Type)
            .FirstOrDefaultAsync(n => n.Id == _currentUser.Id, cancellationToken);

        // A missing user node gives a stub with no roots rather than an error.
        // ExpandUserContextAsync throws in the same case.
        if (userNode == null)
        {
            _logger.LogWarning("User node not found for {UserId}, creating stub response", _currentUser.Id);
            // Return stub response if user node doesn't exist yet
            return new UserContextResponse
            {
                User = new Abstractions.Models.TreeItem
                {
                    Id = _currentUser.Id.Node(),
                    Name = _currentUser.Name ?? "Unknown User",
                    TypeId = Abstractions.Enums.NodeTypes.User.Id,
                    TypeName = Abstractions.Enums.NodeTypes.User.Name,
                    Icon = "person",
                    Children = new List<Abstractions.Models.TreeItem>(),
                    IsLeaf = true,
                    HasChildren = false,
                    IsExpanded = false,
                    Depth = 0,
                    Metadata = new Dictionary<string, object>
                    {
                        ["email"] = _currentUser.Email ?? string.Empty
                    }
                },
                Roots = Array.Empty<Abstractions.Models.TreeItem>(),
                Capabilities = GetDefaultCapabilities()
            };
        }

        // Get the user's root headers (child nodes via "has.header" edges)
        var headerEdges = await _context.Edges
            .Include(e => e.Target)
            .ThenInclude(t => t.Properties)
            .Include(e => e.Target)
            .ThenInclude(t => t.Type)
            .Include(e => e.EdgeProperties)
            .Where(e => e.SourceId == _currentUser.Id && 
                       e.Label == "has.header" && 
                       e.IsActive)
            .OrderBy(e => e.Weight)
            .ToListAsync(cancellationToken);

        // The index counts only edges that have a target, in ascending weight order. A zero weight
        // falls back to that position. For weights 0, 0, 3 the values are 0, 1, 3, and the first
        // is not stored because only positive weights go into metadata.
        var rootHeaders = headerEdges
            .Where(e => e.Target != null)
            .Select((e, index) => ToTreeItem(e.Target!, 0, e.Weight != 0 ? (int)e.Weight : index))
            .ToList();

        _logger.LogDebug("Found {Count} root headers for user {UserId}", rootHeaders.Count, _currentUser.Id);

        return new UserContextResponse
        {
            User = ToTreeItem(userNode, 0, 0),
            Roots = rootHeaders,
            Capabilities = GetDefaultCapabilities()
        };
    }

    /// <summary>
    /// Converts a Node entity to a TreeItem DTO.
    /// </summary>
    private static Abstractions.Models.TreeItem ToTreeItem(Node node, int depth = 0, int weight = 0)
    {
        // TypeId is parsed as a Guid first, then the loaded type's Id. If neither parses, the
        // result is Guid.Empty.
        var typeId = Guid.TryParse(node.TypeId, out var parsedTypeId) 
            ? parsedTypeId 
            : (node.Type?.Id != null && Guid.TryParse(node.Type.Id, out var nodeTypeId) 
                ? nodeTypeId 
                : Guid.Empty);

        // When the type is not loaded, TypeName and the icon fall back to the raw TypeId string.
        var treeItem = new Abstractions.Models.TreeItem
        {
            Id = node.Id.Node(),
            Name = node.Name ?? "Unnamed",
            TypeId = typeId,
            TypeName = node.Type?.Name ?? node.TypeId,
            Icon = GetIconForNodeType(node.Type?.Name ?? node.TypeId),
            Children = new List<Abstractions.Models.TreeItem>(),
            IsLeaf = false, // Will be determined by children
            HasChildren = false, // Will be determined by children
            IsExpanded = false,
            Depth = depth,
            Metadata = new Dictionary<string, object>()
        };

        // Add node properties to metadata
        foreach (var prop in node.Properties.Where(p => p.IsActive).Take(10))
        {
            // Take(10) runs before the blank check, so blank properties still use up one of the
            // ten slots.
            if (!string.IsNullOrWhiteSpace(prop.Name) && !string.IsNullOrWhiteSpace(prop.Value))
            {
                // Keys are lowercased, so names differing only in case overwrite each other and
                // the later one wins.
                treeItem.Metadata[prop.Name.ToLowerInvariant()] = prop.Value;
            }
        }

        // Add weight to metadata for ordering
        if (weight > 0)
        {
            // This runs after the properties, so it replaces any property named "weight".
            treeItem.Metadata["weight"] = weight;
        }

        return treeItem;
    }

    /// <summary>
    /// Matching ignores case, and any name not listed maps to "article".
    /// </summary>
    private static string GetIconForNodeType(string typeName)
    {
        return typeName.ToLowerInvariant() switch
        {
            "user" => "person",
            "workspace" => "folder",
            "folder" => "folder",
            "document" => "description",
            "task" => "check_box",
            "project" => "work",
            "team" => "group",
            "file" => "insert_drive_file",
            _ => "article"
        };
    }

    /// <summary>
    /// Retrieves the children of a specific node via OUTGOING edges.
    /// Supports progressive tree exploration by lazy-loading children on expansion.
    /// </summary>
    /// <param name="nodeKey">Node key to fetch children for (must be Node type)</param>
    /// <param name="edgeLabels">Edge labels to follow (empty = all edges)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of child tree items sorted by weight</returns>
    public async Task<IReadOnlyList<Abstractions.Models.TreeItem>> GetChildrenAsync(
        Abstractions.NodeKey nodeKey,
        IEnumerable<string>? edgeLabels = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting children for NodeKey {NodeKey}", nodeKey.Canonical);

        // Validate that this is a Node entity
        if (nodeKey.EntityTypeId != Abstractions.Enums.EntityTypes.Node)
        {
            _logger.LogWarning("GetChildren only supports Node entities, got {EntityType}", nodeKey.EntityTypeId);
            return Array.Empty<Abstractions.Models.TreeItem>();
        }

        if (!nodeKey.InstanceId.HasValue)
        {
            _logger.LogWarning("GetChildren requires an InstanceId, NodeKey: {NodeKey}", nodeKey.Canonical);
            return Array.Empty<Abstractions.Models.TreeItem>();
        }

        var sourceNodeId = nodeKey.InstanceId.Value;

        // Build the query for edges where this node is the SOURCE (outgoing edges)
        var query = _context.Edges
            .Include(e => e.Target)
            .ThenInclude(t => t.Properties)
            .Include(e => e.Target)
            .ThenInclude(t => t.Type)
            .Include(e => e.EdgeProperties)
            .Where(e => e.SourceId == sourceNodeId && e.IsActive);

        // Filter by edge labels if specified
        if (edgeLabels != null && edgeLabels.Any())
        {
            // The labels are copied to a list so they are enumerated once and the Contains can be
            // translated into the SQL query.
            var labelList = edgeLabels.ToList();
            query = query.Where(e => labelList.Contains(e.Label));
        }

        // Execute query with weight-based ordering
        var edges = await query
            .OrderBy(e => e.Weight)
            .ToListAsync(cancellationToken);

        // Convert to tree items, only including edges with valid targets
        var children = edges
            .Where(e => e.Target != null)
            .Select((e, index) => ToTreeItem(e.Target!, 1, e.Weight != 0 ? (int)e.Weight : index))
            .ToList();

        _logger.LogDebug("Found {Count} children for NodeKey {NodeKey}", children.Count, nodeKey.Canonical);

        return children;
    }

    /// <summary>
    /// Expands the user's context tree with configurable depth.
    /// </summary>
    public async Task<ExpandedTreeResponse> ExpandUserContextAsync(
        Guid? userId = null,
        int depth = 1,
        IEnumerable<string>? edgeLabels = null,
        IEnumerable<string>? typeFilter = null,
        CancellationToken cancellationToken = default)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var targetUserId = userId ?? _currentUser.Id;
        var warnings = new List<string>();
        var visitedNodes = new HashSet<Guid>();

        _logger.LogDebug("Expanding user context for user {UserId} with depth {Depth}", targetUserId, depth);

        // Get the user's core node
        var userNode = await _context.Nodes
            .Include(n => n.Properties)
            .Include(n => n.Type)
            .FirstOrDefaultAsync(n => n.Id == targetUserId, cancellationToken);

        if (userNode == null)
        {
            throw new InvalidOperationException($"User not found: {targetUserId}");
        }

        // Create root item for the user
        var rootTreeItem = ToTreeItem(userNode, 0, 0);
        // The user is on the path from the start, so edges leading back to the user are reported
        // as circular and not expanded.
        visitedNodes.Add(userNode.Id);

        // Load children recursively with edge traversal
        var defaultEdgeLabels = new[] { "has.header" };
        
        // With no labels given, the first hop follows "has.header" edges only.
        var children = await LoadChildrenRecursiveAsync(
            sourceNodeId: userNode.Id,
            currentDepth: 0,
            maxDepth: depth,
            edgeLabels: (edgeLabels != null && edgeLabels.Any()) ? edgeLabels : defaultEdgeLabels,
            typeFilter: typeFilter,
            visitedNodes: visitedNodes,
            warnings: warnings,
            cancellationToken: cancellationToken);

        rootTreeItem.Children = children.ToList();
        rootTreeItem.HasChildren = children.Any();
        rootTreeItem.IsLeaf = !children.Any();

        // The stopwatch stops before counting, so elapsed time covers only loading.
        sw.Stop();

        // The total includes the root, while the depth counts levels below it. A root with one
        // child that has one child gives 3 items and depth 2. Children that were only detected at
        // the last level count toward neither.
        var totalItems = CountTreeItems(rootTreeItem);
        var actualDepth = CalculateActualDepth(rootTreeItem);

        _logger.LogInformation("Expanded user context for {UserId}: {TotalItems} items, depth {ActualDepth}, {ElapsedMs}ms",
            targetUserId, totalItems, actualDepth, sw.ElapsedMilliseconds);

        return new ExpandedTreeResponse
        {
            Root = rootTreeItem,
            ActualDepth = actualDepth,
            TotalItems = totalItems,
            Metrics = new Dictionary<string, object>
            {
                ["elapsedMilliseconds"] = sw.ElapsedMilliseconds,
                ["requestedDepth"] = depth,
                ["actualDepth"] = actualDepth,
                ["totalItems"] = totalItems,
                ["warnings"] = warnings.Count
            },
            Warnings = warnings
        };
    }

    /// <summary>
    /// Recursively loads children using edge traversal (source → target).
    /// </summary>
    private async Task<List<Abstractions.Models.TreeItem>> LoadChildrenRecursiveAsync(
        Guid sourceNodeId,
        int currentDepth,
        int maxDepth,
        IEnumerable<string> edgeLabels,
        IEnumerable<string>? typeFilter,
        HashSet<Guid> visitedNodes,
        List<string> warnings,
        CancellationToken cancellationToken)
    {
        // A depth of 0 or less returns no children. Depth 1 returns only the first hop with
        // existence checks.
        if (currentDepth >= maxDepth)
        {
            return new List<Abstractions.Models.TreeItem>();
        }

        // Query edges where sourceId = nodeId (outgoing)
        var query = _context.Edges
            .Include(e => e.Target)
            .ThenInclude(t => t.Properties)
            .Include(e => e.Target)
            .ThenInclude(t => t.Type)
            .Where(e => e.SourceId == sourceNodeId && e.IsActive);

        if (edgeLabels != null && edgeLabels.Any())
        {
            var labelList = edgeLabels.ToList();
            query = query.Where(e => labelList.Contains(e.Label));
        }

        var edges = await query
            .OrderBy(e => e.Weight)
            .ToListAsync(cancellationToken);

        var children = new List<Abstractions.Models.TreeItem>();

        foreach (var edge in edges.Where(e => e.Target != null))
        {
            var targetNode = edge.Target!;
            
            // Check for circular reference
            if (visitedNodes.Contains(targetNode.Id))
            {
                // The same node can add several warnings if it is reached on several paths.
                warnings.Add($"Circular reference detected: {targetNode.Name} (ID: {targetNode.Id})");
                _logger.LogWarning("Circular reference detected for node {NodeId} at depth {Depth}", 
                    targetNode.Id, currentDepth);
                continue;
            }

            // Apply type filter if specified
            if (typeFilter != null && typeFilter.Any())
            {
                var typeName = targetNode.Type?.Name ?? targetNode.TypeId;
                // A node whose type is not in the filter is dropped with its whole subtree, and
                // the match ignores case. The circular check runs first, so filtered-out types
                // still raise cycle warnings.
                if (!typeFilter.Contains(typeName, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
            }

            // The node goes onto the path before recursing, so any edge from its descendants back
            // to it is caught as circular.
            visitedNodes.Add(targetNode.Id);
            // Weight 0 is passed, so items in the expanded tree never carry a "weight" metadata
            // entry.
            var treeItem = ToTreeItem(targetNode, currentDepth + 1, 0);

            // Recursively load grandchildren
            var isAtMaxDepth = currentDepth + 1 >= maxDepth;
            var grandChildren = new List<Abstractions.Models.TreeItem>();
            var hasChildren = false;

            // At the last level children are not loaded, only checked for. HasChildren can then be
            // true while Children is empty, leaving the rest to GetChildrenAsync.
            if (isAtMaxDepth)
            {
                // Check if node has children without loading them
                hasChildren = await _context.Edges
                    .AnyAsync(e => e.SourceId == targetNode.Id && 
                                  e.IsActive && 
                                  e.Label == "has.child",
                             cancellationToken);
            }
            else
            {
                // Below the first level only "has.child" edges are followed. The caller's edge
                // labels apply to the first hop from the user alone.
                grandChildren = await LoadChildrenRecursiveAsync(
                    sourceNodeId: targetNode.Id,
                    currentDepth: currentDepth + 1,
                    maxDepth: maxDepth,
                    edgeLabels: new[] { "has.child" }, // Hierarchical tree uses has.child for expansion
                    typeFilter: typeFilter,
                    visitedNodes: visitedNodes,
                    warnings: warnings,
                    cancellationToken: cancellationToken);
                hasChildren = grandChildren.Any();
            }

            // Removing the node once its subtree is built means the visited set only holds the
            // current path from the user down. A node reached through two separate branches
            // appears under both, and only a real cycle back to an ancestor is skipped.
            visitedNodes.Remove(targetNode.Id);
            treeItem.Children = grandChildren;
            treeItem.HasChildren = hasChildren;
            treeItem.IsLeaf = !hasChildren;

            children.Add(treeItem);
        }

        return children;
    }

    /// <summary>
    /// Counts total items in the tree.
    /// </summary>
    private static int CountTreeItems(Abstractions.Models.TreeItem root)
    {
        var count = 1; // Count self
        foreach (var child in root.Children)
        {
            count += CountTreeItems(child);
        }
        return count;
    }

    /// <summary>
    /// Calculates actual depth of the deepest branch.
    /// </summary>
    private static int CalculateActualDepth(Abstractions.Models.TreeItem root, int currentDepth = 0)
    {
        if (!root.Children.Any())
        {
            return currentDepth;
        }

        // Max is reached only when Children is non-empty, because of the check above.
        return root.Children.Max(child => CalculateActualDepth(child, currentDepth + 1));
    }

    /// <summary>
    /// Gets default capabilities available to users.
    /// </summary>
    /// <returns>List of available capability names</returns>
    private static List<string> GetDefaultCapabilities()
    {
        // A new list is built on each call, so one response changing its list does not affect
        // another.
        return new List<string>
        {
            "Expand",
            "MatchPath",
            "SearchAnchored",
            "read_node",
            "read_field",
            "set_field",
            "list_links",
            "add_link",
            "remove_link"
        };
    }
}
