using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

public sealed record AnnualLeaveUserTag(string IasId);

/// <summary>
/// Days of leave allowed in a year to the users that its tags name.
/// </summary>
public sealed record AnnualLeave(string Id, int Year, double Days, AnnualLeaveUserTag[] UserTags);

public class AnnualLeaveDatabase
{
    private const string Collection = "annual_leaves";

    private readonly DocumentDatabase _documentDatabase;

    public AnnualLeaveDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task SaveAsync(AnnualLeave annualLeave, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, annualLeave.Id, annualLeave, cancellationToken);
    }

    public Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<AnnualLeave>(Collection, cancellationToken);
    }

    public Task DeleteAsync(string id, CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAsync(Collection, id, cancellationToken);
    }
}
