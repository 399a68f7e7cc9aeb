// Stand-in: the hidden resources are not part of this source. These calls take the data that
// CipherSetup hands over and decode nothing.
internal static class ResourceLoader
{
    internal static void ywb(byte[] data)
    {
    }

    internal static void ywc(byte[] data)
    {
    }
}
