/*
 * Registers the version checker and the startup service that drives it as singletons, so all
 * consumers share one checker and its stored update details.
 */
using Autofac;
namespace ManicTime.Mac.StartupServices.VersionCheck;
internal class VersionCheckModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterType<VersionChecker>()
            .SingleInstance();
        builder.RegisterType<VersionCheckService>().As<Oblatix.ManicTime.Shared.StartupServices.IStartupService>().SingleInstance();
    }
}
