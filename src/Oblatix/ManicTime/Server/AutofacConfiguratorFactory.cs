using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

public static class AutofacConfiguratorFactory
{
    /// <summary>
    /// This only constructs the configurator. Configure must still be called to build the
    /// container.
    /// </summary>
    public static AutofacConfigurator Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
    {
        return new AutofacConfigurator(appSettings, startupArguments);
    }
}
