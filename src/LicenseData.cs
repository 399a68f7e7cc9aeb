/// <summary>
/// What a verified licence key grants.
/// </summary>
internal sealed record LicenseData(string? ProductKey, DateOnly? ExpiryDate, int? MaxUsers, bool IsActive);
