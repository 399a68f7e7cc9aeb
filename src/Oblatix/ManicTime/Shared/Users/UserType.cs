namespace Oblatix.ManicTime.Shared.Users;

public enum UserType
{
    /// <summary>
    /// Values start at 1, so a default zero is not a defined member.
    /// </summary>
    Manictime = 1,
    Windows = 2
}
