namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// Plain console text.
/// </summary>
public class ConsoleWriterOutput : IConsoleWriterOutput
{
    public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
    {
        var writer = entryType == ConsoleWriterEntryType.Error ? Console.Error : Console.Out;
        // Only Flush ends the line; any other ending lets the next entry continue on the same
        // line.
        if (lineEnding == ConsoleLineEnding.Flush)
            writer.WriteLine(entry);
        else
            writer.Write(entry);
    }
}
