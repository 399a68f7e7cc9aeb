/// <summary>
/// A licence name (product) and key (edition) as the licence page posts them. The empty key
/// stands for the trial.
/// </summary>
internal sealed record LicenseKey(LicenseKeyKind Kind, string? Product, string? Edition)
{
    private const char Separator = '|';

    public static LicenseKey Empty { get; } = new(LicenseKeyKind.None, null, null);

    public string Value => FormatKey();

    public static LicenseKey Create(string? product, string? edition)
    {
        return new LicenseKey(LicenseKeyKind.Standard, product?.Trim(), edition?.Trim());
    }

    public static LicenseKey Parse(string? formattedKey)
    {
        if (string.IsNullOrEmpty(formattedKey))
            return Empty;

        var parts = formattedKey.Split(Separator, 2);
        return Create(parts[0], parts.Length > 1 ? parts[1] : null);
    }

    public string FormatKey()
    {
        return Kind == LicenseKeyKind.None ? "" : Product + Separator + Edition;
    }
}
