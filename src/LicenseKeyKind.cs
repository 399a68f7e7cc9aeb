/// <summary>
/// A key of kind None skips the licence check, so the server stays in trial.
/// </summary>
internal enum LicenseKeyKind
{
    None,
    Standard
}
