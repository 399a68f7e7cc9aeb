namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public enum ConsoleLineEnding
{
    /// <summary>
    /// The line is complete.
    /// </summary>
    Flush,

    /// <summary>
    /// More of the line follows.
    /// </summary>
    Continue
}
