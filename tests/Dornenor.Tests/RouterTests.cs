/*
 * Tests the router and single page view models, resolved from a started TestApp. Each page gets a
 * NavigateToPage scope, then Prepare or its commands are called, and the NavigateToPage and
 * PageNavigated messages captured from the dispatcher are read. Prepare returns true where the
 * page stays and false where it hands on, as the captured navigations then show. Feature flags go
 * in through ECSConfiguration.Update with NoMinimumVersion, and the cached update info in
 * UserSettings decides whether the update check must ask the Store. Eventually covers navigation
 * that finishes after the awaited call.
 */
using System.Reflection;
using Dornenor.Config;
using Dornenor.Entities;
using Dornenor.Messages;
using Dornenor.Tests.Helpers;
using Dornenor.ViewModels;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.ViewModels.States;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// Navigation through RouterViewModel and the pages' own decisions. Pages that read their strings
/// when they are made (consent, loader, sign-in, installer) need Windows' resources, so a chain
/// stops where it would make one of them, and checks the navigation that reached that boundary.
/// </summary>
public class RouterTests
{
    /// <summary>
    /// The router starts the chain at the disablement check; with the app disabled by policy the
    /// chain stays on that page.
    /// </summary>
    private static async Task<RouterViewModel> InitializedRouter(TestApp app)
    {
        // Sets the private flag directly, so GroupPolicy reports the app as disabled.
        typeof(GroupPolicy).GetField("dornenorEnabled", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(app.Get<GroupPolicy>(), false);
        var router = app.Get<RouterViewModel>();
        // Initialization runs through the command, and the flush waits for what it logged.
        router.InitializeCommand.Execute(null);
        await app.Get<Loggers.Logger>().Flush();
        return router;
    }

    private static T Prepared<T>(TestApp app, object key, Func<T, bool> prepare) where T : NavigatableViewModel
    {
        var viewModel = app.Get<T>();
        // The scope is the navigation the page belongs to. NavigateToPage takes an IPageRouteKey,
        // so the key is cast.
        viewModel.SetScope(new NavigateToPage((Contracts.ViewModels.RouteKeys.IPageRouteKey)key));
        // Every caller expects the page to hand on rather than stay.
        Assert.False(prepare(viewModel));
        return viewModel;
    }

    [Fact]
    public async Task StartUpChainGoesFromTheDisablementCheckToConsentAndFromTheUpdateCheckToAppInit()
    {
        await using var app = await TestApp.Start();
        var pages = app.Capture<NavigateToPage>();

        // With the policy left untouched, the checker moves on, here to consent.
        Prepared<AppDisablementCheckerViewModel>(app, new AppDisablementCheckerRouteKey(), page => page.Prepare(new AppDisablementCheckerRouteKey()));
        app.Get<ECSConfiguration>().Update(new NoMinimumVersion(), "subject");
        // Cached update info for the running version, expiring tomorrow, together with a minimum
        // version of 0.0, lets the update checker go on to app init without the Store.
        UserSettings.Values.UpdateInfo = new UpdateInfo(AppConfiguration.AppVersion, false, DateTime.UtcNow.AddDays(1));
        Prepared<AppUpdateCheckerViewModel>(app, new AppUpdateRouteKey(), page => page.Prepare(new AppUpdateCheckerRouteKey(), new AppUpdateRetryState()));

        await TestApp.Eventually(() => pages.Count == 2);
        // The two navigations come from separate pages and can arrive in either order. Sorting on
        // the AppInit key (false before true) puts consent first.
        Assert.Collection(pages.OrderBy(page => page.RouteKey is AppInitRouteKey),
            page => Assert.IsType<CTAConsentRouteKey>(page.RouteKey),
            page => Assert.IsType<DependenciesInstallerRouteKey>(Assert.IsType<AppInitRouteKey>(page.RouteKey).Child));
    }

    [Fact]
    public async Task UpdatePageDisposesItsStepWhichThenNoLongerAnswers()
    {
        await using var app = await TestApp.Start();
        app.Get<ECSConfiguration>().Update(new NoMinimumVersion(), "subject");
        UserSettings.Values.UpdateInfo = null;
        var page = app.Get<AppUpdateViewModel>();
        page.SetScope(new NavigateToPage(new AppUpdateRouteKey()));
        // With no cached update info, the page keeps itself and can be initialized.
        Assert.True(page.Prepare(new AppUpdateRouteKey()));
        // The check is answered below, so the Store is not asked.
        UserSettings.Values.UpdateInfo = new UpdateInfo(AppConfiguration.AppVersion, false, DateTime.UtcNow.AddDays(1));
        page.Initialize();
        // Captured only after Initialize, so only what the page does after being disposed is
        // counted.
        var pages = app.Capture<NavigateToPage>();

        page.Dispose();
        // Once disposed, the page's step no longer answers CheckUpdateFailed, so no navigation
        // follows.
        await app.Dispatcher.Dispatch(new CheckUpdateFailed(new InvalidOperationException()));

        Assert.Empty(pages);
    }

    /// <summary>
    /// Feature flags that lower the minimum app version below any version.
    /// </summary>
    private sealed class NoMinimumVersion : EcsClient.IEcsConfiguration
    {
        public DateTimeOffset Expires => DateTimeOffset.MaxValue;
        /// <summary>
        /// Only the minimum-version key gets an answer, 0.0, which is below any app version. Every
        /// other lookup returns its default.
        /// </summary>
        public string GetStringOrDefault(string agent, string key, string? defaultValue) => key == "gwy__windows_app_min_version" ? "0.0" : defaultValue!;
        public bool GetBoolOrDefault(string agent, string key, bool defaultValue) => defaultValue;
        public double GetDoubleOrDefault(string agent, string key, double defaultValue) => defaultValue;
        public int GetIntOrDefault(string agent, string key, int defaultValue) => defaultValue;
    }

    [Fact]
    public async Task DisabledAppShowsTheDisablementPageWhoseButtonCloses()
    {
        await using var app = await TestApp.Start();
        var shown = app.Capture<PageNavigated>();
        var closes = app.Capture<CloseApplication>();

        var router = await InitializedRouter(app);
        await TestApp.Eventually(() => shown.Count > 0);

        Assert.IsType<AppDisablementCheckerRouteKey>(Assert.Single(shown).RouteKey);
        var page = Assert.IsType<AppDisablementCheckerViewModel>(router.ActivePageViewModel);
        page.PrimaryCommand.Execute(null);
        await TestApp.Eventually(() => closes.Count > 0);
        Assert.Single(closes);
    }

    [Fact]
    public async Task PageShownAgainIsPreparedInPlaceAndBlankPagesCannotBeUnmounted()
    {
        await using var app = await TestApp.Start();
        var router = await InitializedRouter(app);
        // The first unmount empties the page slot, so the unmount after capturing is rejected as
        // AlreadyUnmounted.
        await app.Dispatcher.Dispatch(new UnmountPage());
        var shown = app.Capture<PageNavigated>();
        var pageRejected = app.Capture<UnmountPageRejected>();
        var underlayRejected = app.Capture<UnmountUnderlayRejected>();

        await app.Dispatcher.Dispatch(new UnmountPage());
        // No underlay is shown either, so this is rejected the same way.
        await app.Dispatcher.Dispatch(new UnmountUnderlay());
        await app.Dispatcher.Dispatch(new NavigateToPage(new WebAppOutageRouteKey(Variant.Commercial)));
        var outage = router.ActivePageViewModel;
        // Same route type, other variant: the router keeps the view model and prepares it again
        // with the new key, so outage stays the active page.
        await app.Dispatcher.Dispatch(new NavigateToPage(new WebAppOutageRouteKey(Variant.Consumer)));
        // Both outage navigations raise PageNavigated, which makes the count of 2.
        await TestApp.Eventually(() => shown.Count == 2 && pageRejected.Count == 1 && underlayRejected.Count == 1);

        Assert.Equal(nameof(UnmountPageRejectedReason.AlreadyUnmounted), Assert.Single(pageRejected).Reason);
        Assert.Equal(nameof(UnmountUnderlayRejectedReason.AlreadyUnmounted), Assert.Single(underlayRejected).Reason);
        Assert.Same(outage, router.ActivePageViewModel);
        Assert.Equal(Variant.Consumer, Assert.IsType<WebAppOutageRouteKey>(outage.RouteKey).Variant);
    }

    [Fact]
    public async Task FailurePageRetriesTheKeyItNamesAndClose()
    {
        await using var app = await TestApp.Start();
        var pages = app.Capture<NavigateToPage>();
        var page = app.Get<WebView2RuntimeNotFoundViewModel>();
        page.SetScope(new NavigateToPage(new WebView2RuntimeNotFoundRouteKey()));
        Assert.True(page.Prepare(new WebView2RuntimeNotFoundRouteKey()));

        var closes = app.Capture<CloseApplication>();
        // Primary retries app init with the dependencies installer as its child, and secondary
        // closes the app.
        page.PrimaryCommand.Execute(null);
        page.SecondaryCommand.Execute(null);
        await TestApp.Eventually(() => pages.Count > 0 && closes.Count > 0);

        Assert.IsType<DependenciesInstallerRouteKey>(Assert.IsType<AppInitRouteKey>(Assert.Single(pages).RouteKey).Child);
        Assert.Single(closes);
    }

    [Fact]
    public async Task FailedUpdateIsRetriedUntilTheRetriesAreExhausted()
    {
        await using var app = await TestApp.Start();
        var pages = app.Capture<NavigateToPage>();
        // One retry state is shared across all attempts and counts them.
        var state = new AppUpdateRetryState();
        var failed = app.Get<AppUpdateFailedViewModel>();
        failed.SetScope(new NavigateToPage(new AppUpdateRouteKey()));

        // Each of the first MaxRetries Prepare calls keeps the failure page, and its primary
        // command navigates to an update in progress. The next Prepare hands on to the exhausted
        // step.
        for (var attempt = 0; attempt < AppUpdateRetryState.MaxRetries; attempt++)
        {
            Assert.True(failed.Prepare(new AppUpdateFailedRouteKey(), state));
            failed.PrimaryCommand.Execute(null);
        }
        Assert.False(failed.Prepare(new AppUpdateFailedRouteKey(), state));

        // For instance, with MaxRetries at 3 this waits for 3 in-progress navigations plus 1
        // exhausted one, 4 in all.
        await TestApp.Eventually(() => pages.Count == AppUpdateRetryState.MaxRetries + 1);
        var steps = pages.Select(page => Assert.IsType<AppUpdateRouteKey>(page.RouteKey).Child).ToArray();
        Assert.Equal(AppUpdateRetryState.MaxRetries, steps.OfType<AppUpdateInProgressRouteKey>().Count());
        Assert.Single(steps.OfType<AppUpdateRetryExhaustedRouteKey>());
    }

    [Fact]
    public async Task ConsentIsStoredAndAnnounced()
    {
        await using var app = await TestApp.Start();
        var registered = app.Capture<CTAConsentRegistered>();

        // The handler runs within the awaited dispatch, so the setting and the announcement are
        // checked straight away.
        await app.Dispatcher.Dispatch(new RegisterCTAConsent(false));

        Assert.False(UserSettings.Values.IsMeteredConnectionUsageAllowed);
        Assert.False(Assert.Single(registered).Agreed);
    }
}
