namespace Oblatix.ManicTime.Server;

/// <summary>
/// The operation cannot be done on the data as it is.
/// </summary>
public class OperationValidationException : Exception
{
    public OperationValidationException(string message)
        : base(message)
    {
    }
}
