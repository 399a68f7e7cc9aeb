using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

public sealed record LeaveType(string Id, string Name);

/// <summary>
/// The tenant's leave types.
/// </summary>
public class LeaveTypeDatabase(DocumentDatabase documentDatabase)
    : DocumentCollection<LeaveType>(documentDatabase, "leave_types", a => a.Id)
{
    /// <summary>
    /// Empties the whole leave_types collection of the injected database, not a single type.
    /// </summary>
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        return DeleteAllAsync(cancellationToken);
    }
}
