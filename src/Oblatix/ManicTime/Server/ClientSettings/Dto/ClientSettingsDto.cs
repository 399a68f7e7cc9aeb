namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings handed to tracking clients; Global holds the serialized global entries.
/// </summary>
public sealed record ClientSettingsDto(string? Global);
