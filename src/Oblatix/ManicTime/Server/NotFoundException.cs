namespace Oblatix.ManicTime.Server;

/// <summary>
/// Thrown when an id names no record, as ChangeUserEmailAsync does for an unknown user id.
/// </summary>
public class NotFoundException : Exception
{
    public NotFoundException(string message)
        : base(message)
    {
    }
}
