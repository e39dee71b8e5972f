/*
 * Defines two fixed, ordered sets of service providers, created once by the static constructor and
 * shared by every reader of the class. Essential holds five providers, among them serialization,
 * logging and global exception handling. Full holds ten further providers, none of which repeats
 * one from Essential.
 */
using System.Collections.Generic;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Providers;

namespace Dornenor.Config;

public static class ServiceProviderConfiguration
{
    public static readonly IEnumerable<IServiceProvider> Essential;
    public static readonly IEnumerable<IServiceProvider> Full;

    static ServiceProviderConfiguration()
    {
        Essential = new List<IServiceProvider>()
        {
            new SerializerServiceProvider(),
            new LoggerServiceProvider(),
            new UserSettingsServiceProvider(),
            new GlobalExceptionHandlerServiceProvider(),
            new ProcessServiceProvider(),
        };

        Full = new List<IServiceProvider>()
        {
            new ECSServiceProvider(),
            new AppStateServiceProvider(),
            new ViewServiceProvider(),
            new DispatcherServiceProvider(),
            new AppLifecycleLoggerServiceProvider(),
            new MSALServiceProvider(),
            new WindowServiceProvider(),
            new WebView2ServiceProvider(),
            new StoreContextServiceProvider(),
            new BindingServiceProvider(),
        };
    }
}
