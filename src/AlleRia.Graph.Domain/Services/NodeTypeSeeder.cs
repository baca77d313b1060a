/*
 * Writes system node types, edge types and a super-admin user graph into GraphContext from the
 * NodeTypes list, in an order where later steps use type names written by earlier ones. Node types
 * are upserted by Id, with each entry's Name used as the Id. Edge types are inserted only when
 * their source, label and target combination is missing. The super-admin user and its three header
 * nodes are inserted only when the super-admin node is absent. Each step saves its own changes, so
 * a failure in a later step leaves the earlier steps committed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlleRia.Graph.Abstractions;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Seeds system NodeTypes from NodeTypes SmartEnum
/// </summary>
public class NodeTypeSeeder
{
    private readonly GraphContext _context;
    private readonly ILogger<NodeTypeSeeder> _logger;

    public NodeTypeSeeder(GraphContext context, ILogger<NodeTypeSeeder> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Seeds system NodeTypes idempotently
    /// </summary>
    public async Task SeedAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting system node type seeding...");

        // Node types come first because edge types and nodes store NodeType names in SourceId,
        // TargetId and TypeId; the super-admin step uses the User, Workspaces, Workitems and
        // Threads names.
        await SeedNodeTypesAsync(cancellationToken);
        await SeedEdgeTypesAsync(cancellationToken);
        await SeedSuperAdminAsync(cancellationToken);

        _logger.LogInformation("System node type seeding completed.");
    }

    private async Task SeedNodeTypesAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Seeding NodeTypes from SmartEnum ({Count} types)...", NodeTypes.List.Count);
        var upsertedCount = 0;

        foreach (var nt in NodeTypes.List)
        {
            // This runs one query per entry of NodeTypes.List; the found entity is tracked, so
            // edits in the else branch are written by the later SaveChangesAsync.
            var existingType = await _context.NodeTypes
                .FirstOrDefaultAsync(t => t.Id == nt.Name, cancellationToken);

            if (existingType == null)
            {
                // Description, Page, IsRoot and AllowRename are set only here, on creation, and
                // the update branch leaves them as stored. A type named Workspaces gets Page
                // "/workspaces". IsRoot is true only for User, and AllowRename is false for User
                // and for header types.
                var nodeType = new NodeType
                {
                    Id = nt.Name,
                    Name = nt.Name,
                    Description = $"{nt.Name} node type",
                    Icon = nt.Icon,
                    Page = $"/{nt.Name.ToLowerInvariant()}",
                    IsSystem = true,
                    IsHeader = nt.IsHeader,
                    IsRoot = nt == NodeTypes.User,
                    AllowRename = (!nt.IsHeader && nt != NodeTypes.User),
                    AllowRemove = nt.AllowRemove,
                    AllowMove = nt.AllowMove,
                    IsNavigable = !nt.IsLeaf,
                    IsActive = true
                };

                await _context.NodeTypes.AddAsync(nodeType, cancellationToken);
                upsertedCount++;
                _logger.LogInformation("Created NodeType: {Id} ({Name})", nodeType.Id, nodeType.Name);
            }
            else
            {
                // The list-driven fields are re-applied on every run, so changes to NodeTypes
                // reach rows that already exist.
                existingType.Name = nt.Name;
                existingType.Icon = nt.Icon;
                existingType.IsSystem = true;
                existingType.IsHeader = nt.IsHeader;
                existingType.AllowRemove = nt.AllowRemove;
                existingType.AllowMove = nt.AllowMove;
                existingType.IsNavigable = !nt.IsLeaf;
                existingType.IsActive = true;
                
                upsertedCount++;
                _logger.LogDebug("Updated NodeType: {Id} ({Name})", existingType.Id, existingType.Name);
            }
        }

        // The counter grows in both branches, so this saves whenever NodeTypes.List has any entry,
        // and the logged count is every entry processed, not only the created ones.
        if (upsertedCount > 0)
        {
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation("Upserted {Count} NodeTypes", upsertedCount);
        }
    }

    private async Task SeedEdgeTypesAsync(CancellationToken cancellationToken)
    {
        // Only the three identifying columns are loaded, to build a lookup of existing
        // combinations.
        var existingTypes = await _context.EdgeTypes
            .Select(et => new { et.SourceId, et.Label, et.TargetId })
            .ToListAsync(cancellationToken);

        // Keys join source, label and target with a pipe: source A, label L and target B give
        // "A|L|B", the same form built for each candidate below.
        var existingSet = existingTypes.Select(e => $"{e.SourceId}|{e.Label}|{e.TargetId}").ToHashSet();
        var typesToAdd = new List<EdgeType>();
        // Weight counts only the edge types added in this run, in list and Children order. A first
        // run adding five types gives weights 0 to 4, and a later run adding one new type gives it
        // weight 0.
        var weight = 0;

        foreach (var sourceType in NodeTypes.List)
        {
            foreach (var (label, targetType) in sourceType.Children)
            {
                var key = $"{sourceType.Name}|{label}|{targetType}";
                if (!existingSet.Contains(key))
                {
                    var edgeType = new EdgeType
                    {
                        Id = NodeTypes.GenerateGuidV5(new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), $"AlleRia.EdgeType.{sourceType.Name}.{label}.{targetType}"),
                        SourceId = sourceType.Name,
                        Label = label,
                        TargetId = targetType,
                        Weight = weight++,
                        IsMultiple = true,
                        Direction = EdgeDirection.Out
                    };
                    typesToAdd.Add(edgeType);
                    _logger.LogDebug("Prepared EdgeType: {Source} --{Label}--> {Target}", sourceType.Name, label, targetType);
                }
            }
        }

        // All new edge types are written with a single SaveChangesAsync; when none are missing
        // nothing is written.
        if (typesToAdd.Count > 0)
        {
            _context.EdgeTypes.AddRange(typesToAdd);
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation("Seeded {Count} system EdgeTypes", typesToAdd.Count);
        }
        else
        {
            _logger.LogDebug("All system EdgeTypes already exist");
        }
    }

    private async Task SeedSuperAdminAsync(CancellationToken cancellationToken)
    {
        // Only the super-admin node is checked; if it exists, the header nodes and edges are
        // neither inspected nor repaired.
        var superAdminExists = await _context.Nodes
            .AnyAsync(n => n.Id == Users.SuperAdminId, cancellationToken);

        if (superAdminExists)
        {
            _logger.LogDebug("SuperAdmin user already exists");
            return;
        }

        // Create headers first
        var superAdmin = new Node { Id = Users.SuperAdminId, Name = "Super Admin", TypeId = NodeTypes.User.Name, IsActive = true };
        var workspacesHeader = new Node { Id = Users.WorkspacesHeaderId, Name = "Workspaces", TypeId = NodeTypes.Workspaces.Name, IsActive = true };
        var workitemsHeader = new Node { Id = Users.WorkitemsHeaderId, Name = "Work Items", TypeId = NodeTypes.Workitems.Name, IsActive = true };
        var threadsHeader = new Node { Id = Users.ThreadsHeaderId, Name = "Threads", TypeId = NodeTypes.Threads.Name, IsActive = true };

        // Nodes and edges are only added here and written by the one SaveChangesAsync below, so
        // they are saved in the same call.
        _context.Nodes.AddRange(superAdmin, workspacesHeader, workitemsHeader, threadsHeader);

        // Each header hangs from the super-admin by a has.header edge. Weights 0, 1 and 2 set the
        // order Workspaces, Work Items, Threads, and each Id comes from the same namespace with
        // the source, label and target Ids in the name.
        var headerEdges = new[]
        {
            new Edge { Id = NodeTypes.GenerateGuidV5(new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), $"AlleRia.Edge.{Users.SuperAdminId}.has.header.{Users.WorkspacesHeaderId}"), SourceId = Users.SuperAdminId, TargetId = Users.WorkspacesHeaderId, Label = "has.header", Weight = 0, IsActive = true },
            new Edge { Id = NodeTypes.GenerateGuidV5(new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), $"AlleRia.Edge.{Users.SuperAdminId}.has.header.{Users.WorkitemsHeaderId}"), SourceId = Users.SuperAdminId, TargetId = Users.WorkitemsHeaderId, Label = "has.header", Weight = 1, IsActive = true },
            new Edge { Id = NodeTypes.GenerateGuidV5(new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), $"AlleRia.Edge.{Users.SuperAdminId}.has.header.{Users.ThreadsHeaderId}"), SourceId = Users.SuperAdminId, TargetId = Users.ThreadsHeaderId, Label = "has.header", Weight = 2, IsActive = true }
        };

        _context.Edges.AddRange(headerEdges);
        await _context.SaveChangesAsync(cancellationToken);
        _logger.LogInformation("Seeded SuperAdmin user with {HeaderCount} header nodes", headerEdges.Length);
    }
}
