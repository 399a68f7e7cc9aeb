namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

/// <summary>
/// The key with which automatic category assignment calls the WebCat service; null when there
/// is none.
/// </summary>
public interface IWebCatApiKeyProvider
{
    Task<string?> GetApiKeyAsync();
}
