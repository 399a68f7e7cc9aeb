namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Joined as Type + "/" + Id to name the section under "scopes".
/// </summary>
public sealed record SettingsScope(string Type, string Id);
