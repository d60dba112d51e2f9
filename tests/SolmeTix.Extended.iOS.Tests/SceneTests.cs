/*
 * Tests of the single scene slot that the app exposes as App.SceneContext. Connecting a Scene
 * helper shows the root and runs work queued with WhenWindowReady, then passes on launch URLs,
 * activities and notification responses. Activation calls toggle IsActive, and a second or failing
 * connection is refused. Disposing the helper disconnects the scene, after which the context is
 * null again. Each test drives the host through OnMain so UIKit calls run on the main thread, and
 * each test leaves the slot empty so the next one can connect.
 */
using Foundation;
using UIKit;
using UserNotifications;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class SceneTests
{
    [Fact]
    public void ConnectingShowsTheRootAndRunsQueuedWorkThenDeliversIncomingEvents()
    {
        // Records every callback in arrival order, so one assertion can check that queued work
        // runs before any incoming event and that the window is already key when it runs.
        var order = new List<string>();
        // This is queued before any scene exists, so it can only run once a connection makes the
        // window ready.
        OnMain(() => App.WhenWindowReady(() => order.Add("queued, key " + App.SceneContext.Window.IsKeyWindow)));
        Action<NSUrl> url = u => order.Add("url " + u.AbsoluteString);
        Action<NSUserActivity> activity = a => order.Add("activity " + a.ActivityType);
        Action<UNNotificationResponse, bool> response = (r, initial) => order.Add("response " + r.ActionIdentifier + " " + initial);
        // These are static events, so the finally block must remove them; otherwise later tests
        // would keep appending to this list.
        IOSIncomingEvents.OpenUrlReceived += url;
        IOSIncomingEvents.UserActivityReceived += activity;
        IOSIncomingEvents.NotificationResponseReceived += response;
        try
        {
            // Each event kind appears once in the options; the expected list shows them delivered
            // as url, activity, then response, with the response's bool argument true.
            var options = new UISceneConnectionOptions
            {
                UrlContexts = new NSSet<UIOpenUrlContext>(new UIOpenUrlContext(new NSUrl("app://a"))),
                UserActivities = new NSSet<NSUserActivity>(new NSUserActivity("browse")),
                NotificationResponse = new UNNotificationResponse { ActionIdentifier = "open" },
            };
            using var scene = new Scene(options: options);
            Assert.True(scene.Window.IsKeyWindow);
            Assert.False(scene.Window.Hidden);
            Assert.IsType<UINavigationController>(scene.Window.RootViewController);
            Assert.Equal(["queued, key True", "url app://a", "activity browse", "response open True"], order);
            Assert.Same(scene.WindowScene, App.SceneContext.Scene);
        }
        finally
        {
            IOSIncomingEvents.OpenUrlReceived -= url;
            IOSIncomingEvents.UserActivityReceived -= activity;
            IOSIncomingEvents.NotificationResponseReceived -= response;
        }
        // This is checked after the using block has disposed the scene, which disconnects it.
        Assert.Null(App.SceneContext);
    }

    [Fact]
    public void ActivationStateFollowsTheScene()
    {
        // With activate false the scene is connected but never activated, so IsActive starts
        // false.
        using var scene = new Scene(activate: false);
        Assert.False(App.SceneContext.IsActive);
        OnMain(() => Host.Activate(scene.Delegate, scene.WindowScene));
        Assert.True(App.SceneContext.IsActive);
        OnMain(() => Host.ResignActive(scene.Delegate, scene.WindowScene));
        Assert.False(App.SceneContext.IsActive);
        OnMain(() => Host.Activate(scene.Delegate, scene.WindowScene));
        // Entering background after a fresh activation must also clear IsActive, not only
        // resigning.
        OnMain(() => Host.EnterBackground(scene.Delegate, scene.WindowScene));
        Assert.False(App.SceneContext.IsActive);
    }

    [Fact]
    public void ASecondSceneIsRefused()
    {
        using var scene = new Scene();
        var second = new TestSceneDelegate();
        // While one scene holds the slot a second connect throws, and the first window stays the
        // context's window.
        Assert.Throws<InvalidOperationException>(() => OnMain(() => Host.Connect(second)));
        Assert.Same(scene.Window, App.SceneContext.Window);
    }

    [Fact]
    public void AFailedConnectionCancelsQueuedWorkAndFreesTheSlot()
    {
        var cancelled = false;
        // The second callback is the cancel path, and it must run instead of the work when the
        // connection fails.
        OnMain(() => App.WhenWindowReady(() => { }, () => cancelled = true));
        // Throwing from root creation makes Connect fail after the work above was queued.
        var failing = new TestSceneDelegate { Root = () => throw new NotSupportedException() };
        Assert.Throws<NotSupportedException>(() => OnMain(() => Host.Connect(failing)));
        Assert.True(cancelled);
        Assert.Null(App.SceneContext);
        Assert.Null(failing.Window);
        // A fresh Scene connects after the failure, which shows the slot was freed.
        using var scene = new Scene();
        Assert.NotNull(App.SceneContext);
    }

    [Fact]
    public void DisconnectingUnbindsTheControllerTree()
    {
        // The page is created before any scene exists and becomes bound only once it is in the
        // connected window's tree.
        var page = OnMain(() => iOSPageHelper.InstantiatePageViewController<FirstPageVM>());
        using (new Scene(() => new UINavigationController(page)))
            Assert.True(OnMain(() => page.IsViewBinded()));
        // After dispose disconnects the scene, the page is unbound and CurrentPageVM is cleared as
        // well.
        Assert.False(OnMain(() => page.IsViewBinded()));
        Assert.Null(App.SceneContext);
        Assert.Null(App.CurrentPageVM);
    }
}
