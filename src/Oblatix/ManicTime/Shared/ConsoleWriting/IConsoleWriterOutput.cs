namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public interface IConsoleWriterOutput
{
    /// <summary>
    /// The line ending decides whether this entry ends its line.
    /// </summary>
    void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding);
}
