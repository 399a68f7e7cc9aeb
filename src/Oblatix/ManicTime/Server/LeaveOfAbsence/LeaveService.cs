using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The users' leaves of absence.
/// </summary>
public class LeaveService(DocumentDatabase documentDatabase)
    : DocumentCollection<Leave>(documentDatabase, "leaves", a => a.Id)
{
    /// <summary>
    /// Removes every leave whose UserId matches, whatever its leave type.
    /// </summary>
    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        return DeleteWhereAsync(a => a.UserId == userId, cancellationToken);
    }
}
