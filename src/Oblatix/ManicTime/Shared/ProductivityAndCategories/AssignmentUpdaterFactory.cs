using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories;

public class AssignmentUpdaterFactory
{
    private readonly DocumentDatabase _documentDatabase;

    public AssignmentUpdaterFactory(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        // A missing document gives an empty list.
        var stored = await _documentDatabase.GetAsync<Assignment[]>(AssignmentUpdater.Collection, AssignmentUpdater.DocumentId, cancellationToken).ConfigureAwait(false);
        return new AssignmentUpdater(_documentDatabase, stored ?? []);
    }
}
