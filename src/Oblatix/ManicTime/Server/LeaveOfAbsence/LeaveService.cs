using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The users' leaves of absence, as documents.
/// </summary>
public class LeaveService
{
    private const string Collection = "leaves";

    private readonly DocumentDatabase _documentDatabase;

    public LeaveService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task SaveAsync(Leave leave, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, leave.Id, leave, cancellationToken);
    }

    public Task<Leave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<Leave>(Collection, cancellationToken);
    }

    public async Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        foreach (var leave in (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.UserId == userId))
            await _documentDatabase.DeleteAsync(Collection, leave.Id, cancellationToken).ConfigureAwait(false);
    }
}
