/*
 * Encrypts and decrypts strings with TripleDES using a key and IV held in static fields. SetKey
 * and SetIv must run first, or both operations throw InvalidOperationException. Encrypt turns
 * UTF-8 text into Base64 ciphertext, Decrypt reverses it, and each call creates a new TripleDES
 * instance.
 */
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
    private static byte[]? s_key;
    private static byte[]? s_initializationVector;

    internal static void SetKey(byte[] key)
    {
        // Keeps the caller's array reference, so later changes to that array affect later calls.
        s_key = key;
    }

    internal static void SetIv(byte[] initializationVector)
    {
        s_initializationVector = initializationVector;
    }

    internal static string Encrypt(string source)
    {
        EnsureInitialized();

        using var tripleDes = TripleDES.Create();
        // The key must be 16 or 24 bytes and the IV 8 bytes, or creating the transform throws.
        using var encryptor = tripleDes.CreateEncryptor(s_key!, s_initializationVector!);
        var value = Encoding.UTF8.GetBytes(source);
        return Convert.ToBase64String(encryptor.TransformFinalBlock(value, 0, value.Length));
    }

    internal static string Decrypt(string source)
    {
        EnsureInitialized();

        using var tripleDes = TripleDES.Create();
        using var decryptor = tripleDes.CreateDecryptor(s_key!, s_initializationVector!);
        var value = Convert.FromBase64String(source);
        // Throws FormatException on non-Base64 input and CryptographicException when the padding
        // check fails.
        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(value, 0, value.Length));
    }

    private static void EnsureInitialized()
    {
        if (s_key == null || s_initializationVector == null)
        {
            throw new InvalidOperationException("Not initialized.");
        }
    }
}
