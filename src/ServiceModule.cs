/*
 * Registers LicenseInfoProvider and LicenseUpdateService with Autofac, each as a single shared
 * instance per container.
 */
using Autofac;

public class ServiceModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LicenseInfoProvider>().SingleInstance();
        builder.RegisterType<LicenseUpdateService>().SingleInstance();
    }
}
