namespace Oblatix.ManicTime.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS name of the machine's domain; the machine name outside a domain.
    /// </summary>
    public static string GetMachineNetBiosDomain()
    {
        return Environment.UserDomainName;
    }
}
