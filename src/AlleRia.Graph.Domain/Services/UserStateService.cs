/*
 * Keeps one in-memory tree state per user, cached by the current user's id, built from graph nodes
 * and edges loaded through the EF Core context. GetUserStateAsync builds the state from the user's
 * own node on first use, and the refresh, synthetic-edge and evidence methods call it first and
 * then change that shared object in place. ExportSnapshotAsync flattens the state into a
 * UserStateSnapshot made of dictionaries and anonymous objects, masking metadata whose lower-cased
 * key contains a listed pattern. ImportSnapshotAsync reverses this, reading values from either
 * dictionaries or object properties, and replaces the cached state.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Abstractions.Models;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Client-side UserState tree built lazily from property graph.
/// </summary>
public class UserStateService : IUserStateService
{
    private readonly ICurrentUser _currentUser;
    private readonly GraphContext _context;
    private readonly ILogger<UserStateService> _logger;
    /// <summary>
    /// Per-user cache for the life of this service instance; an entry is added on first build or by
    /// import and is never removed here.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, UserState> _userStates = new();

    public UserStateService(
        ICurrentUser currentUser,
        GraphContext context,
        ILogger<UserStateService> logger)
    {
        _currentUser = currentUser;
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Get user state, building if necessary.
    /// </summary>
    public async Task<UserState> GetUserStateAsync(CancellationToken cancellationToken = default)
    {
        // A cache hit returns the same instance every other method changes, so the database is
        // queried only when no state exists yet.
        if (_userStates.TryGetValue(_currentUser.Id, out var state))
        {
            return state;
        }

        // Build user state from user node
        var userNode = await _context.Nodes
            .Include(n => n.Properties)
            .Include(n => n.Type)
            .FirstOrDefaultAsync(n => n.Id == _currentUser.Id, cancellationToken);

        // No node with the current user's id means there is no root to build from, so every public
        // method fails with this exception until that node exists.
        if (userNode == null)
        {
            throw new InvalidOperationException($"User node not found: {_currentUser.Id}");
        }

        var rootItem = CreateTreeItemFromNode(userNode);
        // A fresh state holds only the root item, keyed by its canonical key, and starts at
        // Version 1.
        state = new UserState
        {
            Root = rootItem,
            LastRefresh = DateTime.UtcNow,
            Version = 1
        };
        state.Items[rootItem.Id.Canonical] = rootItem;
        // Plain indexer assignment, so if two callers build at once the last one stored wins.
        _userStates[_currentUser.Id] = state;

        return state;
    }

    /// <summary>
    /// Build UserState tree from filed work items.
    /// </summary>
    public async Task<UserState> RefreshFromWorkItemsAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Refreshing UserState from WorkItems for user {UserId}", _currentUser.Id);

        // Ensures a root exists first; this throws if the user node is missing, before any edges
        // are read.
        var state = await GetUserStateAsync(cancellationToken);

        // Query all active edges from user to work items with has.header label
        var userEdges = await _context.Edges
            .Include(e => e.Target)
                .ThenInclude(t => t!.Properties)
            .Include(e => e.Target)
                .ThenInclude(t => t!.Type)
            .Where(e => e.SourceId == _currentUser.Id &&
                       e.Label == "has.header" &&
                       e.IsActive)
            .ToListAsync(cancellationToken);

        // Build tree items for each work item
        foreach (var edge in userEdges.Where(e => e.Target != null))
        {
            // Safe to dereference because the loop already filtered out edges whose Target did not
            // load.
            var target = edge.Target!;

            // Build tree item with metadata from properties
            var workItem = CreateTreeItemFromNode(target);

            // Keyed by canonical key, so a second refresh overwrites the same entries instead of
            // duplicating them; entries are only added or overwritten here, never removed.
            state.Items[workItem.Id.Canonical] = workItem;
            // Maps the graph node id of each work item to its tree key, letting callers go from a
            // node id to its entry in Items.
            state.WorkItemIndex[target.Id] = workItem.Id.Canonical;
        }

        state.LastRefresh = DateTime.UtcNow;
        // Version goes up on every refresh, even when the edge query returns nothing.
        state.Version++;

        _logger.LogInformation("Refreshed UserState: {ItemCount} items, {WorkItemCount} WorkItems",
            state.Items.Count, state.WorkItemIndex.Count);

        return state;
    }

    /// <summary>
    /// Add synthetic edge for filtering/organization.
    /// </summary>
    public async Task AddSyntheticEdgeAsync(string sourceKey, string targetKey, string label, double weight = 0.0, CancellationToken cancellationToken = default)
    {
        var state = await GetUserStateAsync(cancellationToken);

        var syntheticEdge = new SyntheticEdge
        {
            SourceKey = sourceKey,
            TargetKey = targetKey,
            Label = label,
            Weight = weight
        };

        // Deduplicate: check if edge already exists before adding
        var edgeExists = state.SyntheticEdges.Any(e =>
            string.Equals(e.SourceKey, syntheticEdge.SourceKey, StringComparison.Ordinal) &&
            string.Equals(e.TargetKey, syntheticEdge.TargetKey, StringComparison.Ordinal) &&
            string.Equals(e.Label, syntheticEdge.Label, StringComparison.Ordinal));

        // Only source, target and label decide duplicates, compared ordinally; adding
        // ("a","b","tag") with weight 0.5 after it already exists with weight 0.0 keeps the old
        // 0.0 edge and leaves Version unchanged.
        if (!edgeExists)
        {
            state.SyntheticEdges.Add(syntheticEdge);
            state.Version++;

            _logger.LogDebug("Added synthetic edge: {Source} --[{Label}]-> {Target}",
                sourceKey, label, targetKey);
        }
        else
        {
            _logger.LogDebug("Skipped adding duplicate synthetic edge: {Source} --[{Label}]-> {Target}",
                sourceKey, label, targetKey);
        }
    }

    /// <summary>
    /// Attach evidence from Find stage.
    /// </summary>
    public async Task AttachEvidenceAsync(string treeItemKey, Evidence evidence, CancellationToken cancellationToken = default)
    {
        var state = await GetUserStateAsync(cancellationToken);

        // The evidence list for a tree key is created on first attach, so the lookups below never
        // miss.
        if (!state.EvidenceMap.ContainsKey(treeItemKey))
        {
            state.EvidenceMap[treeItemKey] = new List<Evidence>();
        }

        // Log existing evidence before attach for debugging
        var existingEvidence = state.EvidenceMap[treeItemKey].ToList();
        // ToList copies the list, so the logged values reflect the state before the replace below.
        if (existingEvidence.Count > 0)
        {
            _logger.LogDebug("Existing evidence for {TreeItem} before attach ({Count}): {Items}",
                treeItemKey, existingEvidence.Count,
                string.Join(", ", existingEvidence.Select(e => $"{e.PropertyId}:{e.Score:F3}")));
        }

        // Remove existing evidence for this property
        var existing = state.EvidenceMap[treeItemKey]
            .FirstOrDefault(e => e.PropertyId == evidence.PropertyId);
        // Replace semantics per PropertyId: with [P1:0.40] stored, attaching P1:0.90 removes the
        // old entry and leaves [P1:0.90]; only the first match is removed.
        if (existing != null)
        {
            state.EvidenceMap[treeItemKey].Remove(existing);
        }

        // Add new evidence
        state.EvidenceMap[treeItemKey].Add(evidence);
        // Every attach bumps Version, even when the new evidence equals the old.
        state.Version++;

        _logger.LogDebug("Attached evidence to {TreeItem}: Property {PropertyId}, Score {Score:F3}",
            treeItemKey, evidence.PropertyId, evidence.Score);
    }

    /// <summary>
    /// Export snapshot for client persistence.
    /// </summary>
    public async Task<UserStateSnapshot> ExportSnapshotAsync(bool sanitize = true, CancellationToken cancellationToken = default)
    {
        // Export also goes through the lazy build, so it can throw when the user node is missing.
        var state = await GetUserStateAsync(cancellationToken);

        // Validate and sanitize before export
        var validationResult = ValidateAndSanitize(state, sanitize);

        // Deduplicate synthetic edges by logical key (SourceKey, TargetKey, Label)
        var deduplicatedSyntheticEdges = state.SyntheticEdges
            .GroupBy(e => (e.SourceKey, e.TargetKey, e.Label))
            .Select(g => g.First())
            .ToList();

        // Use dictionary format for better cross-system compatibility (System.Text.Json)
        var snapshot = new UserStateSnapshot
        {
            Version = "1.0",
            CreatedAt = DateTime.UtcNow,
            UserId = _currentUser.Id,
            RootNodeKey = state.Root.Id.Canonical,
            Items = state.Items.ToDictionary(
                kvp => kvp.Key,
                kvp => SerializeTreeItem(kvp.Value, sanitize, validationResult)),
            SyntheticEdges = deduplicatedSyntheticEdges
                .Select(e => (object)new
                {
                    // Property names here must match the names ImportSnapshotAsync looks up
                    // through GetPropertyValue.
                    SourceKey = e.SourceKey,
                    TargetKey = e.TargetKey,
                    Label = e.Label,
                    Weight = e.Weight,
                    Metadata = e.Metadata
                })
                .ToList(),
            WorkItemIndex = new Dictionary<Guid, string>(state.WorkItemIndex),
            EvidenceMap = state.EvidenceMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList()),
            Metadata = new Dictionary<string, object>()
            {
                ["itemCount"] = state.Items.Count,
                ["workItemCount"] = state.WorkItemIndex.Count,
                ["evidenceCount"] = state.EvidenceMap.Sum(kvp => kvp.Value.Count),
                ["syntheticEdgeCount"] = deduplicatedSyntheticEdges.Count,
                ["lastRefresh"] = state.LastRefresh,
                ["version"] = state.Version,
                ["sanitized"] = sanitize,
                ["sanitizationResult"] = new
                {
                    success = validationResult.Success,
                    sanitizedFieldCount = validationResult.SanitizedFields.Count,
                    sanitizedFields = validationResult.SanitizedFields,
                    timestamp = validationResult.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffffff")
                }
            }
        };

        // The count logged is of recorded fields from validation, which stays zero when sanitize
        // is false.
        _logger.LogInformation("Exported snapshot for user {UserId}: {ItemCount} items, {SanitizedCount} fields sanitized",
            _currentUser.Id, state.Items.Count, validationResult.SanitizedFields.Count);

        return snapshot;
    }

    /// <summary>
    /// Validate and sanitize UserState before export.
    /// </summary>
    private SanitizationResult ValidateAndSanitize(UserState state, bool sanitize)
    {
        // Success is set to true and nothing below changes it.
        var result = new SanitizationResult
        {
            Success = true,
            Timestamp = DateTime.UtcNow
        };

        // Keys are matched as substrings of the lower-cased field name, and the value is the label
        // used in Reason; SanitizeMetadata repeats this same table, so both must change together.
        var sensitivePatterns = new Dictionary<string, string>()
        {
            ["ssn"] = "Social Security Number",
            ["credit_card"] = "Credit Card Number",
            ["bank_account"] = "Bank Account Number",
            ["passport"] = "Passport Number",
            ["driver_license"] = "Driver License Number",
            ["medical_record"] = "Medical Record Number"
        };

        foreach (var item in state.Items.Values)
        {
            if (item.Metadata != null)
            {
                foreach (var kvp in item.Metadata)
                {
                    var fieldName = kvp.Key.ToLowerInvariant();

                    // With sanitize false the loop records nothing and the result stays empty.
                    if (sanitize)
                    {
                        var masked = false;

                        // Check for sensitive patterns in field names
                        foreach (var pattern in sensitivePatterns)
                        {
                            // For example a field named "User_SSN_Last4" becomes "user_ssn_last4",
                            // which contains "ssn", so it is recorded with Reason "Field contains
                            // Social Security Number".
                            if (fieldName.Contains(pattern.Key))
                            {
                                masked = true;
                                result.SanitizedFields.Add(new SanitizedField
                                {
                                    FieldName = kvp.Key,
                                    Reason = $"Field contains {pattern.Value}",
                                    Action = "masked",
                                    Location = "TreeItem: " + item.Name
                                });
                                // The break keeps one entry per field even when several patterns
                                // match.
                                break;
                            }
                        }

                        // Check for sensitive content patterns
                        if (!masked && IsSensitiveField(fieldName))
                        {
                            result.SanitizedFields.Add(new SanitizedField
                            {
                                FieldName = kvp.Key,
                                Reason = "Contains sensitive data pattern",
                                Action = "masked",
                                Location = "TreeItem: " + item.Name
                            });
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Substring test against a fixed word list; callers pass lower-cased names, and the
    /// ignore-case comparison makes casing irrelevant anyway.
    /// </summary>
    private bool IsSensitiveField(string fieldName)
    {
        var sensitivePatterns = new[] { "password", "secret", "token", "key", "credential", "email", "phone", "address" };
        return sensitivePatterns.Any(p => fieldName.Contains(p, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Import snapshot from client.
    /// </summary>
    public async Task ImportSnapshotAsync(UserStateSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        // Nothing else in this method is awaited, so it runs synchronously.
        await Task.CompletedTask;

        // A snapshot can only be imported for the same user id it was exported for.
        if (snapshot.UserId != _currentUser.Id)
        {
            throw new InvalidOperationException($"Cannot import snapshot for different user");
        }

        _logger.LogInformation("Importing snapshot for user {UserId}, version {Version}",
            snapshot.UserId, snapshot.Version);

        // Validate root key
        if (!NodeKey.TryParse(snapshot.RootNodeKey, out var parsedRootKey))
        {
            // Note that the root entry is then read with the raw string key, so a parseable key
            // that is absent from Items still throws KeyNotFoundException.
            throw new InvalidOperationException($"Invalid root NodeKey: {snapshot.RootNodeKey}");
        }

        // Rebuild UserState
        var state = new UserState
        {
            Root = DeserializeTreeItem(snapshot.Items[snapshot.RootNodeKey]),
            LastRefresh = snapshot.Metadata.ContainsKey("lastRefresh")
                ? Convert.ToDateTime(snapshot.Metadata["lastRefresh"])
                : DateTime.UtcNow,
            Version = snapshot.Metadata.ContainsKey("version")
                ? Convert.ToInt32(snapshot.Metadata["version"])
                : 1
        };

        // Rebuild items dictionary (items are dictionaries after JSON deserialization)
        foreach (var kvp in snapshot.Items)
        {
            // Reuses the root instance built above, so state.Root and Items[root key] are the same
            // object.
            var treeItem = kvp.Key == snapshot.RootNodeKey ? state.Root : DeserializeTreeItem(kvp.Value);
            state.Items[kvp.Key] = treeItem;
        }

        // Index and evidence are copied entry by entry; evidence lists are new lists, though the
        // Evidence objects are shared with the snapshot.
        foreach (var kvp in snapshot.WorkItemIndex)
        {
            state.WorkItemIndex[kvp.Key] = kvp.Value;
        }

        foreach (var kvp in snapshot.EvidenceMap)
        {
            state.EvidenceMap[kvp.Key] = kvp.Value.ToList();
        }

        // Rebuild synthetic edges (also dictionaries after JSON deserialization)
        foreach (var edgeObj in snapshot.SyntheticEdges)
        {
            // Handle metadata deserialization safely
            var metadata = GetPropertyValue(edgeObj, "Metadata");
            // A Dictionary<string, object> is adopted as is, sharing the reference; any other
            // object has its public properties copied, with null values stored as empty strings.
            Dictionary<string, object> metadataDict = new Dictionary<string, object>();
            if (metadata != null)
            {
                if (metadata is Dictionary<string, object> dict)
                {
                    metadataDict = dict;
                }
                else
                {
                    // Convert object to dictionary if needed
                    var props = metadata.GetType().GetProperties();
                    foreach (var prop in props)
                    {
                        metadataDict[prop.Name] = prop.GetValue(metadata) ?? "";
                    }
                }
            }

            // Missing fields fall back to empty strings and weight 0, so malformed edges still
            // load rather than failing.
            var edge = new SyntheticEdge
            {
                SourceKey = GetPropertyValue(edgeObj, "SourceKey")?.ToString() ?? "",
                TargetKey = GetPropertyValue(edgeObj, "TargetKey")?.ToString() ?? "",
                Label = GetPropertyValue(edgeObj, "Label")?.ToString() ?? "",
                Weight = Convert.ToDouble(GetPropertyValue(edgeObj, "Weight") ?? 0.0),
                Metadata = metadataDict
            };
            // No duplicate check here, unlike AddSyntheticEdgeAsync; duplicates collapse at the
            // next export.
            state.SyntheticEdges.Add(edge);
        }

        // Store imported state
        _userStates[_currentUser.Id] = state;

        _logger.LogInformation("Imported snapshot: {ItemCount} items, {SyntheticEdgeCount} synthetic edges",
            state.Items.Count, state.SyntheticEdges.Count);
    }

    /// <summary>
    /// Rebuilds one item from what SerializeTreeItem wrote, accepting either a
    /// Dictionary&lt;string, object&gt; or an object with matching property names.
    /// </summary>
    private TreeItem DeserializeTreeItem(object itemObj)
    {
        // Handle both Dictionary (from JSON deserialization) and proper object
        var nodeKeyObj = GetPropertyValue(itemObj, "NodeKey");
        if (nodeKeyObj == null)
        {
            throw new InvalidOperationException("Invalid TreeItem format: missing NodeKey");
        }

        // Validate NodeKey format
        var nodeKeyStr = nodeKeyObj.ToString();
        // The key must parse as a NodeKey; an item whose key cannot be parsed aborts the whole
        // import.
        if (!NodeKey.TryParse(nodeKeyStr!, out var nodeKey))
        {
            throw new InvalidOperationException($"Invalid NodeKey: {nodeKeyStr}");
        }

        var metadata = GetPropertyValue(itemObj, "Metadata");
        Dictionary<string, object> metadataDict = new Dictionary<string, object>();
        if (metadata != null)
        {
            if (metadata is Dictionary<string, object> dict)
            {
                metadataDict = dict;
            }
            else
            {
                // Convert arbitrary object to dictionary
                var props = metadata.GetType().GetProperties();
                foreach (var prop in props)
                {
                    metadataDict[prop.Name] = prop.GetValue(metadata) ?? "";
                }
            }
        }

        // Children are not restored, so every imported item is a leaf at its stored Depth; a
        // TypeId present but not a valid Guid makes Guid.Parse throw.
        return new TreeItem
        {
            Id = nodeKey,
            Name = GetPropertyValue(itemObj, "Name")?.ToString() ?? "Unnamed",
            TypeId = Guid.Parse(GetPropertyValue(itemObj, "TypeId")?.ToString() ?? Guid.Empty.ToString()),
            TypeName = GetPropertyValue(itemObj, "TypeName")?.ToString() ?? "Unknown",
            Icon = GetPropertyValue(itemObj, "Icon")?.ToString() ?? "article",
            Depth = Convert.ToInt32(GetPropertyValue(itemObj, "Depth") ?? 0),
            Children = new List<TreeItem>(),
            IsLeaf = true,
            HasChildren = false,
            IsExpanded = false,
            Metadata = metadataDict,
            IsSynthetic = Convert.ToBoolean(GetPropertyValue(itemObj, "IsSynthetic") ?? false),
            IsModified = Convert.ToBoolean(GetPropertyValue(itemObj, "IsModified") ?? false),
            IsDeleted = Convert.ToBoolean(GetPropertyValue(itemObj, "IsDeleted") ?? false)
        };
    }

    /// <summary>
    /// Only the exact type Dictionary&lt;string, object&gt; takes the dictionary path; anything
    /// else is read through a public property of that name, and a missing key or property yields
    /// null.
    /// </summary>
    private object? GetPropertyValue(object obj, string propertyName)
    {
        // Handle Dictionary
        if (obj is Dictionary<string, object> dict)
        {
            return dict.TryGetValue(propertyName, out var value) ? value : null;
        }

        // Handle anonymous type or regular object
        var prop = obj.GetType().GetProperty(propertyName);
        return prop?.GetValue(obj);
    }

    /// <summary>
    /// Maps a loaded node, whose Properties and Type should be included by the query, into an
    /// unexpanded tree item at depth 0.
    /// </summary>
    private TreeItem CreateTreeItemFromNode(Node node)
    {
        // Parse TypeId safely (empty Guid if invalid)
        var typeId = Guid.TryParse(node.TypeId, out var parsedTypeId) ? parsedTypeId : Guid.Empty;

        var item = new TreeItem
        {
            Id = node.Id.Node(),
            Name = node.Name ?? "Unnamed",
            TypeId = typeId,
            TypeName = node.Type?.Name ?? node.TypeId,
            Icon = GetIconForType(node.Type?.Name ?? node.TypeId),
            Children = new List<TreeItem>(),
            IsLeaf = false,
            HasChildren = false,
            IsExpanded = false,
            Depth = 0,
            Metadata = new Dictionary<string, object>()
        };

        // Add properties to metadata
        foreach (var prop in node.Properties.Where(p => p.IsActive))
        {
            // Blank names or values are skipped, so metadata never holds empty entries from the
            // graph.
            if (!string.IsNullOrWhiteSpace(prop.Name) && !string.IsNullOrWhiteSpace(prop.Value))
            {
                // Keys are lower-cased, so properties named "Email" and "email" collide and the
                // later one in enumeration wins.
                item.Metadata[prop.Name.ToLowerInvariant()] = prop.Value;
            }
        }

        return item;
    }

    /// <summary>
    /// Produces the dictionary form DeserializeTreeItem reads back; its keys must stay in step with
    /// those lookups.
    /// </summary>
    private object SerializeTreeItem(TreeItem item, bool sanitize, SanitizationResult sanitizationResult)
    {
        // Sanitize metadata if requested
        var sanitizedMetadata = sanitize
            ? SanitizeMetadata(item.Metadata, item.Name, sanitizationResult)
            : item.Metadata;

        // With sanitize false this holds the item's own metadata dictionary rather than a copy.
        return new Dictionary<string, object>
        {
            ["NodeKey"] = item.Id.Canonical,
            ["Name"] = item.Name,
            ["TypeId"] = item.TypeId,
            ["TypeName"] = item.TypeName,
            ["Icon"] = item.Icon,
            ["Depth"] = item.Depth,
            ["Metadata"] = sanitizedMetadata!,
            ["IsSynthetic"] = item.IsSynthetic,
            ["IsModified"] = item.IsModified,
            ["IsDeleted"] = item.IsDeleted
        };
    }

    /// <summary>
    /// Returns a new dictionary and leaves the item's metadata untouched; keys keep their original
    /// casing, and only the test uses the lower-cased form.
    /// </summary>
    private Dictionary<string, object>? SanitizeMetadata(Dictionary<string, object>? metadata, string location, SanitizationResult sanitizationResult)
    {
        if (metadata == null)
        {
            return null;
        }

        var sanitized = new Dictionary<string, object>();
        var sensitivePatterns = new Dictionary<string, string>()
        {
            ["ssn"] = "Social Security Number",
            ["credit_card"] = "Credit Card Number",
            ["bank_account"] = "Bank Account Number",
            ["passport"] = "Passport Number",
            ["driver_license"] = "Driver License Number",
            ["medical_record"] = "Medical Record Number"
        };

        foreach (var kvp in metadata)
        {
            var fieldName = kvp.Key.ToLowerInvariant();
            var value = kvp.Value;
            var shouldSanitize = false;

            // Check for sensitive patterns in field names
            foreach (var pattern in sensitivePatterns)
            {
                if (fieldName.Contains(pattern.Key))
                {
                    shouldSanitize = true;
                    break;
                }
            }

            // Check for sensitive content patterns
            if (!shouldSanitize && IsSensitiveField(fieldName))
            {
                shouldSanitize = true;
            }

            if (shouldSanitize)
            {
                // Matching values are replaced wholesale, so the key survives in the export but
                // its content does not.
                sanitized[kvp.Key] = "[REDACTED]";
            }
            else
            {
                sanitized[kvp.Key] = value;
            }
        }

        return sanitized;
    }

    /// <summary>
    /// Case-insensitive mapping from type name to icon name; unknown types get "article", the same
    /// default DeserializeTreeItem uses.
    /// </summary>
    private string GetIconForType(string typeName)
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
}
