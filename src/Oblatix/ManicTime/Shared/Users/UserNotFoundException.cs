namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Carries only a fixed message and names no user or id.
/// </summary>
public class UserNotFoundException : Exception
{
    public UserNotFoundException()
        : base("User not found.")
    {
    }
}
