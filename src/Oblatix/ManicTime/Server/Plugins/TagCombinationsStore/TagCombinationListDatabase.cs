using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

public sealed record TagCombinationList(string Id, string Name, string[] TagCombinations);

/// <summary>
/// The tenant's stored lists of tag combinations, as documents.
/// </summary>
public class TagCombinationListDatabase
{
    private const string Collection = "tag_combination_lists";

    private readonly DocumentDatabase _documentDatabase;

    public TagCombinationListDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task SaveAsync(TagCombinationList list, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, list.Id, list, cancellationToken);
    }

    public Task<TagCombinationList[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<TagCombinationList>(Collection, cancellationToken);
    }

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAllAsync(Collection, cancellationToken);
    }
}
