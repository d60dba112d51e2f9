/*
 * Tests of application start. Reading App forces the shared one-time Initialize, after which
 * module services resolve and the launch options are kept. Later Initialize calls are refused or
 * have no effect. A failed ApplicationInitialization stays failed and wraps the first error.
 * Background and foreground transitions hide the application model and show it again later.
 */
using System.Runtime.CompilerServices;
using Foundation;
using SolmeTix.Extended.Core;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class StartupTests
{
    [Fact]
    public void InitializeRunsTheModuleAndResolvesItsServices()
    {
        // Reading App runs the lazy initialization on the main thread with the launch dictionary
        // checked below.
        var app = App;
        Assert.True(app.IsInitialized);
        Assert.IsType<GlobalNavigationManager>(Extended.Core.AppContext.NavigationManager);
        Assert.Same(app, Service<IApplicationManager>.GetInstance().Application);
        // The test module's registration replaces the extended module's stylization service, so
        // the resolved instance is the shared RecordingStylization.
        Assert.Same(TestModule.Stylization, Service<INavStylizationService>.GetInstance());
        Assert.IsType<iOSViewFactory>(Service<IViewFactory>.GetInstance());
        Assert.Same(app.Model, FrameBinder.GetBindedFrame(app));
        Assert.Equal("test", app.LaunchOptions[new NSString("launch")].ToString());
        Assert.Null(app.DefaultNavigationBarType);
    }

    [Fact]
    public void InitializeRefusesWrongCallsAndKeepsTheFirstStart()
    {
        var app = App;
        // This is a bare UIApplication rather than a BindableApplication, and Initialize rejects
        // it with a plain Exception.
        var plain = (UIApplication)RuntimeHelpers.GetUninitializedObject(typeof(UIApplication));
        Assert.Throws<Exception>(() => plain.Initialize(null));
        // Off the main thread a repeat call throws; on the main thread a differing bar type
        // throws, while a plain repeat call does not throw and the app stays initialized.
        Assert.Throws<InvalidOperationException>(() => app.Initialize(null));
        OnMain(() =>
        {
            Assert.Throws<InvalidOperationException>(() => app.Initialize(null, typeof(UINavigationBar)));
            app.Initialize(null);
        });
        Assert.True(app.IsInitialized);
    }

    [Fact]
    public void AFailedStartStaysFailed()
    {
        var initialization = new ApplicationInitialization();
        Assert.Throws<NotSupportedException>(() => initialization.Run(() => throw new NotSupportedException()));
        // The second Run does not start again; it throws with the first failure as its
        // InnerException.
        var again = Assert.Throws<InvalidOperationException>(() => initialization.Run(() => { }));
        Assert.IsType<NotSupportedException>(again.InnerException);
        Assert.False(initialization.IsInitialized);
        Assert.False(initialization.CanRequestUi);
    }

    [Fact]
    public void BackgroundHidesTheApplicationModelAndForegroundShowsItAfterADelay()
    {
        var model = App.Model;
        OnMain(() => Host.EnterBackground());
        Assert.True(model.Hidden);
        OnMain(() => Host.EnterForeground());
        // Foreground does not show the model at once; Eventually polls for up to about five
        // seconds.
        Assert.True(model.Hidden);
        Assert.True(Eventually(() => !model.Hidden));

        // After a background, foreground, background burst the model is still hidden 600 ms later,
        // so the pending show from the middle foreground must not undo the later background.
        OnMain(() => { Host.EnterBackground(); Host.EnterForeground(); Host.EnterBackground(); });
        Thread.Sleep(600);
        Assert.True(OnMain(() => model.Hidden));
        OnMain(() => Host.EnterForeground());
        Assert.True(Eventually(() => !model.Hidden));
    }
}
