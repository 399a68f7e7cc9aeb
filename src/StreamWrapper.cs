// Stand-in: the hidden stream decoder is not part of this source. The stream is handed back
// as it is, undecoded.
internal static class StreamWrapper
{
    internal static Stream zcv(Stream stream)
    {
        return stream;
    }
}
