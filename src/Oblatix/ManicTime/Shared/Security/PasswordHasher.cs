using Microsoft.AspNetCore.Identity;

namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// Salted PBKDF2 password hashes, through ASP.NET Core Identity's hasher.
/// </summary>
public class PasswordHasher
{
    private readonly PasswordHasher<object> _hasher = new();

    public string HashPassword(string password)
    {
        return _hasher.HashPassword(this, password);
    }

    public bool VerifyHashedPassword(string hashedPassword, string password)
    {
        return _hasher.VerifyHashedPassword(this, hashedPassword, password) != PasswordVerificationResult.Failed;
    }
}
