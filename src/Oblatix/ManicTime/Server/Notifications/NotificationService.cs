using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Notifications;

public sealed record Notification(string Id, int UserId, string Message, DateTime CreatedUtc);

/// <summary>
/// Notifications for users.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase)
    : DocumentCollection<Notification>(documentDatabase, "notifications", a => a.Id)
{
    /// <summary>
    /// Removes every notification whose UserId matches. It returns a task to await, even though the
    /// name has no Async suffix.
    /// </summary>
    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        return DeleteWhereAsync(a => a.UserId == userId, cancellationToken);
    }
}
