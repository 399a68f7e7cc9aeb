// Stand-in: the hidden diagnostic messages are not part of this source; none is decoded.
internal static class DiagnosticMessages
{
    internal static string FileDeleteFailedFormat => throw new NotSupportedException("The hidden diagnostic messages are not part of this source.");

    internal static string TraceCategory => throw new NotSupportedException("The hidden diagnostic messages are not part of this source.");
}
