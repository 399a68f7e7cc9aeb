/*
 * Chooses the WebCat API key from the license. A missing or disabled license gives null, and a
 * license carrying an API key yields the Base64 MD5 hash of that key. Otherwise the provider falls
 * back to the signed token from DocumentVersionProvider.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Microsoft.Extensions.DependencyInjection;

internal class HashingWebCatApiKeyProvider(IServiceProvider serviceProvider) : IWebCatApiKeyProvider
{
    private readonly LicenseInfoProvider _licenseInfoProvider = serviceProvider.GetRequiredService<LicenseInfoProvider>();

    private readonly DocumentVersionProvider _documentVersionProvider = serviceProvider.GetRequiredService<DocumentVersionProvider>();

    private readonly HashAlgorithm _hashAlgorithm = 
        MD5.Create();

    public async Task<string?> GetApiKeyAsync()
    {
        var licenseInfo = _licenseInfoProvider.GetLicenseInfo();
        if (licenseInfo == null || licenseInfo.Status.IsDisabled)
            return null;

        // A Kind equal to its default is treated as no key, so the version token is used instead.
        if (licenseInfo.ApiKey.Kind != default)
        {
            var hash = 
                _hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseInfo.ApiKey.Value));
            
            // MD5 gives 16 bytes, so this result is always 24 Base64 characters.
            return Convert.ToBase64String(hash);
        }

        return await _documentVersionProvider.GetVersionAsync();
    }
}
