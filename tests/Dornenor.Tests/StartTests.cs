/*
 * Checks the app's start in three parts. The providers' registrations must cover every handler and
 * give the Dispatcher its strategies in order. AppConfiguration must read the test host's
 * App.config and fail on a missing key or an unknown environment. UserSettings must survive a save
 * and a fresh Init from the same file. The App.config test edits the shared configuration file and
 * restores it in finally, which relies on tests not running in parallel.
 */
using System.Configuration;
using System.Reflection;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Dispatchers;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Entities;
using Dornenor.Foundation;
using Dornenor.Loggers;
using Dornenor.Tests.Helpers;
using Dornenor.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// The start: the container of the providers, the app settings and the user settings.
/// </summary>
public class StartTests
{
    [Fact]
    public async Task ProvidersRegisterEveryHandlerAndTheDispatcherWithItsStrategies()
    {
        await using var app = await TestApp.Start();

        // Registered, not resolved: the sign-in handlers need the AAD client id of a real install.
        var registered = app.Get<IServiceProviderIsService>();
        // ReflectionRegistry maps each message type to its handler types, and each of those must
        // be known to the container.
        Assert.All(ReflectionRegistry.AllHandlerTypes.Values.SelectMany(types => types), handlerType => Assert.True(registered.IsService(handlerType)));
        Assert.Contains(typeof(Handlers.LaunchDevToolHandler), ReflectionRegistry.AllHandlerTypes[typeof(Messages.LaunchDevTool)]);
        Assert.IsType<ScopedDispatcher>(app.Get<IScopedDispatcher>());
        // Strategies is non-public and is read by reflection. Assert.Equal compares the sequence
        // in order: inline, internal, then web app.
        var strategies = typeof(Dispatcher).GetProperty("Strategies", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(app.Dispatcher);
        Assert.Equal([app.Get<InlineDispatcher>(), app.Get<InternalDispatcher>(), app.Get<WebAppDispatcher>()], (IEnumerable<IDispatcherStrategy>)strategies!);
    }

    [Fact]
    public void AppConfigurationReadsTheAppSettingsAndAMissingKeyFails()
    {
        // These values come from the test host's App.config.
        Assert.Equal("Dornenor", AppConfiguration.AppName);
        Assert.Equal(Contracts.Config.Environment.Development, AppConfiguration.AppEnvironment);
        Assert.Equal(new Uri("http://localhost:8080/"), AppConfiguration.ConsumerAppUrl);
        Assert.False(AppConfiguration.FileLogger);
        Assert.Contains("ECS_TENANT", AppConfiguration.OverrideableConfigs);

        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var tenant = config.AppSettings.Settings["ECS_TENANT"].Value;
        try
        {
            config.AppSettings.Settings.Remove("ECS_TENANT");
            // An environment name that matches no Environment value.
            config.AppSettings.Settings["APP_ENV"].Value = "Nowhere";
            config.Save();
            // RefreshSection makes ConfigurationManager reread the saved file instead of its
            // cached section.
            ConfigurationManager.RefreshSection("appSettings");

            // The missing key throws from the property, while the read without override gives
            // null.
            Assert.Equal("Variable ECS_TENANT does not exist (Parameter 'key')", Assert.Throws<ArgumentException>(() => AppConfiguration.ECSTenant).Message);
            Assert.Null(AppConfiguration.GetAsStringWithoutOverride("ECS_TENANT"));
            Assert.Throws<InvalidOperationException>(() => AppConfiguration.AppEnvironment);
        }
        finally
        {
            // The key was removed, so it is added back rather than set.
            config.AppSettings.Settings.Add("ECS_TENANT", tenant);
            config.AppSettings.Settings["APP_ENV"].Value = "Development";
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    /// <summary>
    /// Permitted files are local or network paths in Windows' form, which this machine can't make.
    /// </summary>
    [Fact]
    public async Task UserSettingsAreSavedAndReadBack()
    {
        await using var app = await TestApp.Start();
        // A settings file that doesn't exist yet reads as a first launch.
        Assert.True(UserSettings.Values.IsFirstLaunch);

        var user = new User(new AccountId("oid.tid", "oid", "tid"), "contoso.sharepoint.com", UserType.Commercial);
        UserSettings.Values.CurrentUser = user;
        UserSettings.Values.WindowPlacement = new WindowPlacement(10, 20, 800, 600, true);
        await UserSettings.Save();

        // Init rereads the same file, so the asserts check what was stored, including that it is
        // no longer a first launch.
        await UserSettings.Init(app.Serializer, app.Get<Logger>(), app.SettingsFile);

        Assert.False(UserSettings.Values.IsFirstLaunch);
        Assert.Equal(UserType.Commercial, UserSettings.Values.CurrentUser.Type);
        Assert.Equal("contoso.sharepoint.com", UserSettings.Values.CurrentUser.SharePointHostname);
        Assert.Equal(new WindowPlacement(10, 20, 800, 600, true), UserSettings.Values.WindowPlacement);
    }
}
