/// <summary>
/// Hands TripleDesCipher its key and IV by casting each string character to a byte (keeping the low
/// 8 bits), then passes a Base64-decoded byte array to ResourceLoader.ywb or ywc.
/// </summary>
internal static class CipherSetup
{
    internal static void LoadCipherKey()
    {
        var key = "<cipher-key-placeholder>";
        TripleDesCipher.SetKey(key.Select(c => (byte)c).ToArray());
        ResourceLoader.ywb(Convert.FromBase64String("AAAAAAAAAAA="));
    }

    internal static void LoadCipherIv()
    {
        var initializationVector = "<iv-key>";
        TripleDesCipher.SetIv(initializationVector.Select(c => (byte)c).ToArray());
        ResourceLoader.ywc(Convert.FromBase64String("AAAAAAAAAAA="));
    }
}
