// The example app: iOS's part (launch, scene connection, activation, the user's taps) is played
// through the iOS stand-in's Host; everything else is the module's work.
using Foundation;
using SolmeTix;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.iOS;
using UIKit;

var app = new ExampleApplication();
var scene = new ExampleSceneDelegate();
app.InvokeOnMainThread(() =>
{
    app.Initialize(new NSDictionary());
    var windowScene = Host.Connect(scene);
    Host.Activate(scene, windowScene);
});

app.InvokeOnMainThread(() =>
{
    var page = (UIViewController)SolmeTix.Extended.Core.AppContext.NavigationManager.CurrentView;
    Console.WriteLine($"On screen: {page.GetType().Name}, title \"{page.NavigationItem.Title}\", active {page.GetViewModel().Active}");
});

public class ExampleApplication : BindableApplication
{
    protected override IEnumerable<Module> CreateModules() => [new SolmeTixExtendedIOSModule()];
}

public class ExampleSceneDelegate : BindableSceneDelegate
{
    protected override UIViewController CreateRootViewController(UIWindowScene scene) => new ExampleRootController();
}

public class ExampleRootController : BaseRootController
{
    protected override void InitialViewRequested() => SolmeTix.Extended.Core.AppContext.NavigationManager.ShowView<WelcomePageVM>();
}

public class WelcomePageVM : ExtendedPageVM
{
    public WelcomePageVM() { Title.DisplayText = "Welcome"; }
}

[View]
public class WelcomeViewController : UIViewController { }
