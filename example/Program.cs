// The example app: iOS's part (launch, scene connection, activation, the user's taps) is played
// through the iOS stand-in's Host; everything else is the module's work.
using Foundation;
using SolmeTix;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.iOS;
using UIKit;

// Each InvokeOnMainThread block below runs one step, and later blocks read what earlier ones left
// behind, so their order matters.
var app = new ExampleApplication();
var scene = new ExampleSceneDelegate();
app.InvokeOnMainThread(() =>
{
    // The app is initialized before the scene connects, and Activate receives the window scene
    // that Connect returned for this same scene delegate.
    app.Initialize(new NSDictionary());
    var windowScene = Host.Connect(scene);
    Host.Activate(scene, windowScene);
});

app.InvokeOnMainThread(() =>
{
    // CurrentView is cast to UIViewController, so by this step the navigation manager must already
    // hold a view controller.
    var page = (UIViewController)SolmeTix.Extended.Core.AppContext.NavigationManager.CurrentView;
    Console.WriteLine($"On screen: {page.GetType().Name}, title \"{page.NavigationItem.Title}\", active {page.GetViewModel().Active}");
});

// One navigation: show a second page, then go back.
app.InvokeOnMainThread(() =>
{
    var navigation = SolmeTix.Extended.Core.AppContext.NavigationManager;
    // The inflate action stores 42 under "item"; DetailsPageVM.PassArguments reads that same key,
    // so the next line prints item 42.
    navigation.ShowView<DetailsPageVM>(inflateBundle: bundle => bundle["item"] = 42);
    Console.WriteLine($"Shown: {Stack(navigation)}, details got item {((DetailsPageVM)navigation.CurrentPageVM).Item}");
    navigation.GoBack();
    Console.WriteLine($"Back: {Stack(navigation)}");
});

// One answered alert: the page asks, the user taps OK.
INotification<NotificationResult> question = null;
app.InvokeOnMainThread(() =>
{
    var page = SolmeTix.Extended.Core.AppContext.NavigationManager.CurrentPageVM;
    // question is assigned inside this block but read after the blocks, which is why it is
    // declared outside them.
    question = page.As<ISimpleInteractions>().AskUser("Keep the welcome page?", "Question");
});
app.InvokeOnMainThread(() =>
{
    // The alert is found as the controller presented over the window's root controller.
    var alert = (UIAlertController)scene.Window.RootViewController.PresentedViewController;
    Console.WriteLine($"Alert: \"{alert.Message}\" [{string.Join(", ", alert.Actions.Select(a => a.Title))}], tapping OK");
    Host.TapAlertAction(alert, "OK");
});
// Result blocks this thread until the notification's task has a result.
Console.WriteLine($"Answer: {question.WaitForResult().Result}");

// Joins the titles at indexes 0 to ViewsCount - 1 of the navigation controller that holds the
// current view; with titles Welcome and Details it prints "Welcome > Details". The controller must
// be a UINavigationController holding at least ViewsCount controllers.
static string Stack(INavigationManager navigation)
    => string.Join(" > ", Enumerable.Range(0, navigation.ViewsCount).Select(i => ((UINavigationController)((UIViewController)navigation.CurrentView).NavigationController).ViewControllers[i].NavigationItem.Title));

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

public class DetailsPageVM : ExtendedPageVM
{
    public object Item { get; private set; }
    public DetailsPageVM() { Title.DisplayText = "Details"; }
    public override void PassArguments(IPageVMBundle bundle) => Item = bundle["item"];
}

[View]
public class DetailsViewController : UIViewController { }
