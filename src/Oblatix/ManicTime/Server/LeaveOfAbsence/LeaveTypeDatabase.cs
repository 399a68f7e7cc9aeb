using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

public sealed record LeaveType(string Id, string Name);

/// <summary>
/// The tenant's leave types, as documents.
/// </summary>
public class LeaveTypeDatabase
{
    private const string Collection = "leave_types";

    private readonly DocumentDatabase _documentDatabase;

    public LeaveTypeDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task SaveAsync(LeaveType leaveType, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, leaveType.Id, leaveType, cancellationToken);
    }

    public Task<LeaveType[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<LeaveType>(Collection, cancellationToken);
    }

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAllAsync(Collection, cancellationToken);
    }
}
