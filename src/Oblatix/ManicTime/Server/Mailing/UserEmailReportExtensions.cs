using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Mailing;

public sealed record UserEmailReport(string Name, int[] RecipientUserIds);

public static class UserEmailReportExtensions
{
    private const string EmailReportsKey = "emailReports";

    /// <summary>
    /// Takes the user off the recipients of the e-mail reports in the updater's scope and drops
    /// reports that are left without recipients.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        var reports = updater.Get<UserEmailReport[]>(EmailReportsKey);
        if (reports == null)
            return;

        var kept = reports
            .Select(a => a with { RecipientUserIds = a.RecipientUserIds.Where(b => b != userId).ToArray() })
            .Where(a => a.RecipientUserIds.Length > 0)
            .ToArray();
        updater.Set(EmailReportsKey, kept);
        logger.LogInformation("E-mail reports of user {UserId} collected at {Time}: {Count} removed.", userId, timeProvider.GetUtcNow(), reports.Length - kept.Length);
    }
}
