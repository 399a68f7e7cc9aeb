// Stand-in: the hidden stream decoder is not part of this source. The stream is handed back
// as it is, undecoded.
internal static class StreamWrapper
{
    internal static Stream Wrap(Stream stream)
    {
        return stream;
    }
}
