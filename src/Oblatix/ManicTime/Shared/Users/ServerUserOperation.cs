namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// What an administrator may do with a user on the users page.
/// </summary>
public enum ServerUserOperation
{
    Edit,
    ChangePassword,
    Activate,
    Delete
}
