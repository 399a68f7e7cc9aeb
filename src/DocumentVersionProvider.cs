/*
 * Builds a token from the date of the oldest "webcat_word_mapping" metadata entry, signs it with
 * HMAC-SHA256, and caches it after the first lookup. GetVersionAsync queries the database once and
 * reduces the earliest update time to a day number. PrepareSignedToken then turns those bytes into
 * "base64(value).base64(signature)".
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using System.Web;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentVersionProvider
{
    private readonly DocumentDatabase _documentDatabase;
    private string? _currentToken;
    private bool _isInitialized;
    private string _key;
    
    public DocumentVersionProvider(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        Initialize();
    }

    private void Initialize()
    {
        _key = "HWvKma7brFyWRldkwmSt";
    }

    public async Task<string?> GetVersionAsync()
    {
        // Once the flag is set, the cached result is returned even when it is null, so a
        // collection without entries is not queried again.
        if (!_isInitialized)
        {
            var metadata = await _documentDatabase
                .GetMetadataAsync("webcat_word_mapping", DocumentQuery.All, CancellationToken.None)
                .ToArrayAsync()
                .ConfigureAwait(false);
            
            var timestamp = metadata
                .MinBy(a => a.UpdatedUtcTime)?
                .UpdatedUtcTime;

            var dateOnly = timestamp == null ? (DateOnly?)null : DateOnly.FromDateTime(timestamp.Value);
            
            if (dateOnly == null)
                _currentToken = null;
            else
            {
                // DayNumber is an int, so this yields four bytes in the machine's byte order.
                var dayNumber = BitConverter.GetBytes(dateOnly.Value.DayNumber);
                _currentToken = PrepareSignedToken(dayNumber);
            }

            _isInitialized = true;
        }

        return _currentToken;
    }

    private string? PrepareSignedToken(byte[] value)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_key));
        var signature = hmac.ComputeHash(value);
        // Example: the four value bytes become 8 Base64 characters and the 32-byte signature
        // becomes 44, joined by a dot.
        return Convert.ToBase64String(value) + "." + Convert.ToBase64String(signature);
    }
}
