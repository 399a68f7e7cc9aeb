/*
 * Serves the WebCat API key from the "automaticCategoryAssignment.apiKey" app setting and reads it
 * lazily. A settings change only marks the cached key stale. The next GetApiKeyAsync call then
 * rereads the snapshot under the lock, logs if the value changed and clears the flag.
 */
using System.Reactive.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public class CloudWebCatApiKeyProvider : 
    IWebCatApiKeyProvider, IDisposable
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
    private readonly IDisposable _appSettingsSubscription;

    private string? _apiKey;
    private readonly object _syncRoot = new();

    /// <summary>
    /// Starts true so that the first call reads the setting.
    /// </summary>
    private bool _refreshApiKey = true;

    public CloudWebCatApiKeyProvider(GlobalAppSettings appSettings, ILogger<CloudWebCatApiKeyProvider> logger)
    {
        _appSettings = appSettings;
        _logger = logger;
        _appSettingsSubscription = appSettings.Subscribe(OnAppSettingsChanged);
    }

    public Task<string?> GetApiKeyAsync()
    {
        lock (_syncRoot)
        {
            if (_refreshApiKey)
            {
                var previousApiKey = _apiKey;
                _apiKey = _appSettings.GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey");
                // Logging only on a change keeps repeated refreshes with the same value silent,
                // and null and empty both log as not set.
                if (_apiKey != previousApiKey)
                    _logger.LogInformation(string.IsNullOrEmpty(_apiKey) ? "WebCat API key is not set" : "WebCat API key has been set");
                
                _refreshApiKey = false;
            }
            
            return Task.FromResult(_apiKey);
        }
    }

    /// <summary>
    /// Ends the settings subscription, so later changes no longer mark this instance stale.
    /// </summary>
    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
    }

    private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
    {
        lock (_syncRoot)
        {
            _refreshApiKey = true;
        }
    }
}
