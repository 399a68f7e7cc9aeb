// Stand-in: the hidden diagnostic messages are not part of this source; none is decoded.
internal static class DiagnosticMessages
{
    internal static string xbo => throw new NotSupportedException("The hidden diagnostic messages are not part of this source.");

    internal static string xbp => throw new NotSupportedException("The hidden diagnostic messages are not part of this source.");
}
