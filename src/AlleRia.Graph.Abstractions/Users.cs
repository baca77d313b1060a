namespace AlleRia.Graph.Abstractions;

/// <summary>
/// Fixed ids of the seeded super admin and its header nodes.
/// </summary>
public static class Users
{
    /// <summary>The super admin's node id.</summary>
    public static readonly Guid SuperAdminId = new("00000000-0000-0000-0000-000000000001");

    /// <summary>The super admin's Workspaces header.</summary>
    public static readonly Guid WorkspacesHeaderId = new("00000000-0000-0000-0000-000000000002");

    /// <summary>The super admin's Work Items header.</summary>
    public static readonly Guid WorkitemsHeaderId = new("00000000-0000-0000-0000-000000000003");

    /// <summary>The super admin's Threads header.</summary>
    public static readonly Guid ThreadsHeaderId = new("00000000-0000-0000-0000-000000000004");
}
