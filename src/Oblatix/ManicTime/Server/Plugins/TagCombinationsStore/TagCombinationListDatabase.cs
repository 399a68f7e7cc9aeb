using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

public sealed record TagCombinationList(string Id, string Name, string[] TagCombinations);

/// <summary>
/// The tenant's stored lists of tag combinations.
/// </summary>
public class TagCombinationListDatabase(DocumentDatabase documentDatabase)
    : DocumentCollection<TagCombinationList>(documentDatabase, "tag_combination_lists", a => a.Id)
{
    /// <summary>
    /// Empties the whole tag_combination_lists collection of the injected database, not one list.
    /// </summary>
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        return DeleteAllAsync(cancellationToken);
    }
}
