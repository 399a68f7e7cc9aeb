namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The current user may not do the operation; a request answers 403.
/// </summary>
public class AuthorizationException : Exception
{
    public AuthorizationException(Operation operation)
        : base($"Operation {operation} is not allowed.")
    {
    }
}
