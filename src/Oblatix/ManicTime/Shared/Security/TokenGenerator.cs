using System.Security.Cryptography;

namespace Oblatix.ManicTime.Shared.Security;

public class TokenGenerator
{
    /// <summary>
    /// A random URL-safe token of 32 bytes.
    /// </summary>
    public string Generate()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
