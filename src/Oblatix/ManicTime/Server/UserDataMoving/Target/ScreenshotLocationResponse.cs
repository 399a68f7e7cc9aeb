/*
 * Response body carrying a single Location string for a screenshot.
 */
namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class ScreenshotLocationResponse
{
    public string Location { get; set; }
}
