/*
 * Streams an async sequence as newline-delimited JSON: each item is serialized without
 * indentation, then a newline byte is written and the stream flushed, so a reader can consume
 * every item as soon as it is produced.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.Ui;

public static class AsyncEnumerableUiRequestExtensions
{   
    private static readonly byte[] NewLine = Encoding.UTF8.GetBytes("\n");

    public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream,
        CancellationToken cancellationToken = default)
    {
        await using var enumerator = items.WithCancellation(cancellationToken).GetAsyncEnumerator();
        while (await enumerator.MoveNextAsync())
        {
            // Serialization gets no token, so cancellation only takes effect between items, in the
            // enumerator or in the write and flush.
            await JsonSerializer.SerializeAsync(stream, enumerator.Current,
                UiRequestJsonOptions.DefaultNotIndented); // no cancellation
            await stream.WriteAsync(NewLine, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }
    }
}
