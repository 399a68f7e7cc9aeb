// Stand-in: the hidden key initialisation is not part of this source, so no signature or
// encrypted key can be produced for LanguageSettings.
internal static class KeyInitializer
{
    internal static void xaz(LanguageSettings settings)
    {
        throw new NotSupportedException("The hidden key initialisation is not part of this source.");
    }
}
