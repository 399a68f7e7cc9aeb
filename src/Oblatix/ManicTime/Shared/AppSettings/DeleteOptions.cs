namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The only option for deleting a settings entry.
/// </summary>
public enum DeleteOptions
{
    ValueAndSender
}
