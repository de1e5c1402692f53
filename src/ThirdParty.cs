namespace Zenmetra.About;

/// <summary>An upstream component with its license obligation.</summary>
/// <param name="Name">Display name.</param>
/// <param name="License">License identifier, e.g. "MIT".</param>
/// <param name="Url">Optional project or license URL.</param>
public sealed record ThirdParty(string Name, string License, string? Url = null);
