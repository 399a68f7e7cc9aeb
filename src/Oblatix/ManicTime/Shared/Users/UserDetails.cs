namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Name and email are both optional; either may be null.
/// </summary>
public sealed record UserDetails(string? Name, string? Email);
