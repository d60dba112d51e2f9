/*
 * Shared fixture for the iOS tests. It holds a lazily created TestApplication initialized once on
 * the main thread, plus helpers that run code on the main thread or poll for a condition. A module
 * swaps in a recording stylization service, and a Scene helper connects a TestSceneDelegate
 * through Host and disconnects it on dispose. Test parallelization is turned off because every
 * test uses the one app and its single scene slot.
 */
using Foundation;
using SolmeTix;
using SolmeTix.Extended.iOS;
using UIKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeTix.Extended.iOS.Tests;

// The app under test: one per process, initialized once on the main thread as FinishedLaunching does.
public class TestApplication : BindableApplication
{
    /// <summary>
    /// Both modules register services, and StartupTests shows the test module's stylization is the
    /// one resolved.
    /// </summary>
    protected override IEnumerable<Module> CreateModules() => [new SolmeTixExtendedIOSModule(), new TestModule()];

    /// <summary>
    /// The first reader, from any test class, creates the app on its own thread, while Initialize
    /// is marshalled to the main thread.
    /// </summary>
    static readonly Lazy<TestApplication> _app = new(() =>
    {
        var app = new TestApplication();
        app.InvokeOnMainThread(() => app.Initialize(new NSDictionary(new NSString("launch"), new NSString("test"))));
        return app;
    });

    public static TestApplication App => _app.Value;

    public static void OnMain(Action action) => App.InvokeOnMainThread(action);
    public static bool Eventually(Func<bool> condition)
    {
        // Polls up to 100 times, 50 ms apart, evaluating the condition on the main thread, then
        // returns one last evaluation so a late success still counts.
        for (var i = 0; i < 100 && !OnMain(condition); i++) Thread.Sleep(50);
        return OnMain(condition);
    }

    /// <summary>
    /// The result is captured in a local because the Action overload returns nothing, and
    /// InvokeOnMainThread runs synchronously.
    /// </summary>
    public static T OnMain<T>(Func<T> func) { T result = default; OnMain(() => { result = func(); }); return result; }
}

// An app's own module may replace a service of the module, here the navigation stylization.
public class TestModule : Module
{
    public override void RegisterServices(ICompositionBatch batch) => batch.Register<INavStylizationService>(() => Stylization);
    public static readonly RecordingStylization Stylization = new();
}

public class RecordingStylization : INavStylizationService
{
    public readonly List<string> Styled = new();
    public void StylizeViewControllerAppearance(UINavigationController navController, Extended.Core.TransitionStyle style, UIViewController controller)
        => Styled.Add(style.Name + " " + controller.GetType().Name);
}

public class TestSceneDelegate : BindableSceneDelegate
{
    /// <summary>
    /// Tests replace this factory to supply a custom root or to make root creation throw.
    /// </summary>
    public Func<UIViewController> Root = () => new UINavigationController();
    protected override UIViewController CreateRootViewController(UIWindowScene scene) => Root();
}

// A scene connected and active for one test, disconnected after it.
public sealed class Scene : IDisposable
{
    public readonly TestSceneDelegate Delegate = new();
    public readonly UIWindowScene WindowScene;

    public Scene(Func<UIViewController> root = null, UISceneConnectionOptions options = null, bool activate = true)
    {
        // Forces the app to initialize before connecting.
        _ = TestApplication.App;
        if (root != null) Delegate.Root = root;
        WindowScene = TestApplication.OnMain(() => Host.Connect(Delegate, options));
        if (activate) TestApplication.OnMain(() => Host.Activate(Delegate, WindowScene));
    }

    public UIWindow Window => Delegate.Window;
    public UINavigationController Navigation => (UINavigationController)Window.RootViewController;

    /// <summary>
    /// Disconnect is skipped when the delegate has no window, such as when the connection never
    /// created one.
    /// </summary>
    public void Dispose() => TestApplication.OnMain(() => { if (Delegate.Window != null) Host.Disconnect(Delegate, WindowScene); });
}
