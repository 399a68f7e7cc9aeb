using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
    private static byte[]? s_key;
    private static byte[]? s_initializationVector;

    internal static void SetKey(byte[] key)
    {
        s_key = key;
    }

    internal static void SetIv(byte[] initializationVector)
    {
        s_initializationVector = initializationVector;
    }

    internal static string Encrypt(string source)
    {
        EnsureInitialized();

        using var tripleDesCryptoServiceProvider = TripleDES.Create();
        using var encryptor = tripleDesCryptoServiceProvider.CreateEncryptor(s_key!, s_initializationVector!);
        var value = Encoding.UTF8.GetBytes(source);
        byte[]? encryptedBytes = encryptor.TransformFinalBlock(value, 0, value.Length);
        string base64Encoded = Convert.ToBase64String(encryptedBytes);
        return base64Encoded;
    }

    internal static string Decrypt(string source)
    {
        EnsureInitialized();

        using var tripleDesCryptoServiceProvider = TripleDES.Create();
        using var decryptor = tripleDesCryptoServiceProvider.CreateDecryptor(s_key!, s_initializationVector!);
        var value = Convert.FromBase64String(source);
        var decryptedBytes = decryptor.TransformFinalBlock(value, 0, value.Length);
        string base64Encoded = Encoding.UTF8.GetString(decryptedBytes);
        return base64Encoded;
    }

    private static void EnsureInitialized()
    {
        if (s_key == null || s_initializationVector == null)
        {
            throw new InvalidOperationException("Not initialized.");
        }
    }
}
