/*
 * Writes console entries as one JSON object per line with type and message fields, and keeps only
 * Info and Warning entries. Continue-ended pieces build up in a shared buffer under a lock until a
 * Flush entry writes them out joined and clears the buffer.
 */
using Newtonsoft.Json;
using System.Text;

namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
{
    private readonly object _syncRoot = new object();
    private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

    public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
    {
        lock (_syncRoot)
        {
            // Dropped entries never touch the buffer, so they neither appear in the output nor
            // flush pending text.
            if (entryType != ConsoleWriterEntryType.Info && entryType != ConsoleWriterEntryType.Warning)
            {
                return;
            }

            _continueOutputBuffer.Append(entry);

            // Write(Info,"a",Continue) then Write(Warning,"b",Flush) prints type "Warning" with
            // message "ab", because the type comes from the flushing call.
            switch (lineEnding)
            {
                case ConsoleLineEnding.Flush:
                    Console.WriteLine(JsonConvert.SerializeObject(new
                    {
                        type = entryType.ToString(),
                        message = _continueOutputBuffer.ToString()
                    }));
                    _continueOutputBuffer.Clear();
                    break;
                case ConsoleLineEnding.Continue:
                    break;
                default:
                    // The entry is already in the buffer when this throws, so it goes out with the
                    // next flush.
                    throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
            }
        }
    }
}
