using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Notifications;

public sealed record Notification(string Id, int UserId, string Message, DateTime CreatedUtc);

/// <summary>
/// Notifications for users, as documents.
/// </summary>
public class NotificationService
{
    private const string Collection = "notifications";

    private readonly DocumentDatabase _documentDatabase;

    public NotificationService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task SaveAsync(Notification notification, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(Collection, notification.Id, notification, cancellationToken);
    }

    public Task<Notification[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<Notification>(Collection, cancellationToken);
    }

    public async Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        foreach (var notification in (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.UserId == userId))
            await _documentDatabase.DeleteAsync(Collection, notification.Id, cancellationToken).ConfigureAwait(false);
    }
}
