namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// The server's console lines; the start chooses the output.
/// </summary>
public static class ConsoleWriter
{
    public static IConsoleWriterOutput Output { get; set; } = new ConsoleWriterOutput();

    public static void Info(string entry)
    {
        Output.Write(ConsoleWriterEntryType.Info, entry, ConsoleLineEnding.Flush);
    }
}
