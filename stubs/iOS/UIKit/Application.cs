// Stand-in for iOS's UIKit application and scenes, and the host that plays what iOS and the user
// do: scene connection and activation, background and foreground, taps and swipes.
using Foundation;
using ObjCRuntime;
using UserNotifications;

namespace UIKit;

public enum UISceneActivationState { Unattached = -1, ForegroundActive = 0, ForegroundInactive = 1, Background = 2 }

public class UIApplication : UIResponder
{
    public static readonly NSString DidEnterBackgroundNotification = new("UIApplicationDidEnterBackgroundNotification");
    public static readonly NSString WillEnterForegroundNotification = new("UIApplicationWillEnterForegroundNotification");

    public static UIApplication SharedApplication { get; private set; }

    public UIApplication()
    {
        if (SharedApplication != null) throw new ObjCException("There can only be one UIApplication instance.");
        SharedApplication = this;
        MainLoop.Start();
    }

    // With no target the action goes up the responder chain from the first responder.
    public bool SendAction(Selector action, NSObject target, NSObject sender, UIEvent forEvent)
    {
        NSObject receiver = target;
        for (var r = FirstResponder; receiver == null && r != null; r = r.NextResponder)
            if (r.RespondsToSelector(action)) receiver = r;
        if (receiver == null) return false;
        Runtime.Send(receiver, action.Name, sender?.Handle ?? IntPtr.Zero, forEvent?.Handle ?? IntPtr.Zero);
        return true;
    }

    public static class Notifications
    {
        public static NSObject ObserveDidEnterBackground(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(DidEnterBackgroundNotification, n => handler(null, new NSNotificationEventArgs(n)), objectToObserve);
        public static NSObject ObserveWillEnterForeground(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(WillEnterForegroundNotification, n => handler(null, new NSNotificationEventArgs(n)), objectToObserve);
    }
}

public class UISceneSession : NSObject { }

public class UIScene : UIResponder
{
    public UISceneActivationState ActivationState { get; internal set; } = UISceneActivationState.Unattached;
    /// <summary>
    /// Each scene creates its own empty session here. In UIKit, the system supplies the session and
    /// it cannot be created by the app.
    /// </summary>
    public UISceneSession Session { get; } = new();
}

public class UIWindowScene : UIScene { }

public class UIOpenUrlContext : NSObject
{
    public UIOpenUrlContext(NSUrl url) { Url = url; }
    public NSUrl Url { get; }
}

public class UISceneConnectionOptions : NSObject
{
    public NSSet<UIOpenUrlContext> UrlContexts { get; init; }
    public NSSet<NSUserActivity> UserActivities { get; init; }
    public UNNotificationResponse NotificationResponse { get; init; }
}

public class UIWindowSceneDelegate : UIResponder
{
    public UIWindowSceneDelegate() { }
    protected UIWindowSceneDelegate(NSObjectFlag flag) : base(flag) { }
    protected internal UIWindowSceneDelegate(NativeHandle handle) : base(handle) { }
    public virtual UIWindow Window { get; set; }
    public virtual void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions) { }
    public virtual void DidDisconnect(UIScene scene) { }
    public virtual void DidBecomeActive(UIScene scene) { }
    public virtual void WillResignActive(UIScene scene) { }
    public virtual void WillEnterForeground(UIScene scene) { }
    public virtual void DidEnterBackground(UIScene scene) { }
    public virtual void OpenUrlContexts(UIScene scene, NSSet<UIOpenUrlContext> urlContexts) { }
    public virtual void ContinueUserActivity(UIScene scene, NSUserActivity userActivity) { }
}

// What iOS and the user do, played on the main thread by the example and the tests.
public static class Host
{
    public static UIWindowScene Connect(UIWindowSceneDelegate sceneDelegate, UISceneConnectionOptions options = null)
    {
        var scene = new UIWindowScene { ActivationState = UISceneActivationState.ForegroundInactive };
        sceneDelegate.WillConnect(scene, scene.Session, options ?? new UISceneConnectionOptions());
        return scene;
    }

    public static void Activate(UIWindowSceneDelegate sceneDelegate, UIScene scene)
    {
        scene.ActivationState = UISceneActivationState.ForegroundActive;
        sceneDelegate.DidBecomeActive(scene);
    }

    public static void ResignActive(UIWindowSceneDelegate sceneDelegate, UIScene scene)
    {
        scene.ActivationState = UISceneActivationState.ForegroundInactive;
        sceneDelegate.WillResignActive(scene);
    }

    public static void Disconnect(UIWindowSceneDelegate sceneDelegate, UIScene scene)
    {
        scene.ActivationState = UISceneActivationState.Unattached;
        sceneDelegate.DidDisconnect(scene);
    }

    public static void EnterBackground(UIWindowSceneDelegate sceneDelegate = null, UIScene scene = null)
    {
        if (scene != null) { scene.ActivationState = UISceneActivationState.Background; sceneDelegate.DidEnterBackground(scene); }
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.DidEnterBackgroundNotification, UIApplication.SharedApplication);
    }

    public static void EnterForeground(UIWindowSceneDelegate sceneDelegate = null, UIScene scene = null)
    {
        if (scene != null) { scene.ActivationState = UISceneActivationState.ForegroundInactive; sceneDelegate.WillEnterForeground(scene); }
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.WillEnterForegroundNotification, UIApplication.SharedApplication);
    }

    public static void TapAlertAction(UIAlertController alert, string title) => alert.Tap(title);
    public static void TapTab(UITabBarController controller, int index) => controller.Tap(index);
    public static bool SwipeBack(UINavigationController controller) => controller.InteractivePopGestureRecognizer.Begin();
    public static bool TapBackButton(UINavigationController controller)
        => ((int)Runtime.Send(controller, "navigationBar:shouldPopItem:", controller.NavigationBar.Handle, controller.TopViewController?.NavigationItem.Handle ?? IntPtr.Zero) & 0xff) != 0;
    public static void Tap(UIGestureRecognizer recognizer) => recognizer.Begin();
}

// UIKit's own implementations of the selectors that the module may swizzle.
static class Defaults
{
    static readonly Dictionary<Type, string[]> _selectors = new()
    {
        [typeof(NSObject)] = ["setValue:forUndefinedKey:"],
        [typeof(UIResponder)] = ["becomeFirstResponder", "resignFirstResponder"],
        [typeof(UIViewController)] = ["viewDidLoad", "viewWillAppear:", "viewDidAppear:", "viewWillDisappear:", "viewDidDisappear:", "didMoveToParentViewController:"],
        [typeof(UINavigationController)] = ["navigationBar:shouldPopItem:"],
        [typeof(UITableViewCell)] = ["prepareForReuse"],
        [typeof(UICollectionReusableView)] = ["prepareForReuse"],
    };

    internal static string[] SelectorsOf(Type type) => _selectors.TryGetValue(type, out var s) ? s : [];

    internal static IntPtr Run(NSObject self, string selector, IntPtr a, IntPtr b) => selector switch
    {
        "becomeFirstResponder" => ((UIResponder)self).NativeBecome() ? 1 : 0,
        "resignFirstResponder" => ((UIResponder)self).NativeResign() ? 1 : 0,
        "navigationBar:shouldPopItem:" => ShouldPopItem((UINavigationController)self),
        "setValue:forUndefinedKey:" => throw new ObjCException($"[{self.GetType().Name} setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key {Runtime.GetNSObject(b)}."),
        _ => IntPtr.Zero,
    };

    // UIKit's default pops the top page and answers YES.
    static IntPtr ShouldPopItem(UINavigationController controller)
    {
        controller.PopViewController(true);
        return 1;
    }
}
