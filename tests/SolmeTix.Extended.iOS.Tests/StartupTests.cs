using SolmeTix.Extended.Core;
using SolmeTix.Extended.iOS;
using UIKit;
using Xunit;

namespace SolmeTix.Extended.iOS.Tests;

public class StartupTests
{
    [Fact]
    public void InitializeRunsTheModuleAndResolvesItsServices()
    {
        var app = TestApplication.App;
        Assert.True(app.IsInitialized);
        Assert.IsType<GlobalNavigationManager>(Extended.Core.AppContext.NavigationManager);
        Assert.Same(app, Service<IApplicationManager>.GetInstance().Application);
        Assert.IsType<EmptyNavStylizationService>(Service<INavStylizationService>.GetInstance());
        Assert.IsType<iOSViewFactory>(Service<IViewFactory>.GetInstance());
        Assert.True(FrameBinder.IsViewBinded(app));
        Assert.Same(app.Model, FrameBinder.GetBindedFrame(app));
        Assert.Equal("test", app.LaunchOptions.Values.Cast<object>().Single().ToString());
    }
}
