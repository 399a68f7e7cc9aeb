namespace Oblatix.ManicTime.Server.Security;

public enum Operation
{
    EditSettings,
    EditScreenshotsSettings,
    CreateSetup,
    EditTimelines,
    ViewUsers
}
