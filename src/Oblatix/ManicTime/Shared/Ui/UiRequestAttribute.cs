namespace Oblatix.ManicTime.Shared.Ui;

/// <summary>
/// Marks a UI request type; the request is posted under the type's name.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class UiRequestAttribute : Attribute
{
    public UiRequestAccess Access { get; init; } = UiRequestAccess.User;
}

public enum UiRequestAccess
{
    /// <summary>
    /// Anyone may send it; no sign-in is tried.
    /// </summary>
    None,

    /// <summary>
    /// The sender is signed in first.
    /// </summary>
    User
}
