/*
 * Identifies a screenshot by user, environment, time and sequence number. Create only copies its
 * arguments into the properties and does no checks, and OpenIdConnectUserId may be null.
 */
namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class ScreenshotDocumentsResource
{
    public string? OpenIdConnectUserId { get; set; }

    public string EnvironmentId { get; set; }

    public DateTimeOffset ScreenshotTime { get; set; }

    public long Sequence { get; set; }
    
    public static ScreenshotDocumentsResource Create(
        string? openIdConnectUserId,
        string environmentId,
        DateTimeOffset screenshotTime, long sequence)
    {
        return new ScreenshotDocumentsResource()
        {
          OpenIdConnectUserId = openIdConnectUserId, EnvironmentId = environmentId, ScreenshotTime = screenshotTime, Sequence = sequence,  
        };
    }
}
