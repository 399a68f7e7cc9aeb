// Stand-in: the program's hidden string table is not part of this source. Nothing is decoded
// here and no text stands in for the hidden strings; every lookup fails.
internal static class StringLookup
{
    public static string GetString(int id)
    {
        throw new NotSupportedException("The hidden string table is not part of this source.");
    }
}
