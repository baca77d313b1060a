namespace AlleRia.Graph.Abstractions;

/// <summary>
/// The user on whose behalf the services act; the host hands it in.
/// </summary>
public interface ICurrentUser
{
    /// <summary>Gets the user's node id.</summary>
    Guid Id { get; }

    /// <summary>Gets the user's name.</summary>
    string? Name { get; }

    /// <summary>Gets the user's email.</summary>
    string? Email { get; }
}
