/*
 * Connects the single UI scene that SolmeTix supports to a BindableApplication that must already
 * be initialized. WillConnect creates the window if needed and attaches a SceneContext. It builds
 * the root controller, shows the window and marks the context ready, then replays the launch URLs,
 * user activities and notification response. Lifecycle callbacks forward active state to the
 * context, and DidDisconnect tears down both the context and the window.
 */
using System;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class BindableSceneDelegate : UIWindowSceneDelegate
    {
        SceneContext _context;

        public override UIWindow Window { get; set; }

        public BindableSceneDelegate() {}
        protected BindableSceneDelegate(NSObjectFlag flag) : base(flag) {}
        protected internal BindableSceneDelegate(NativeHandle handle) : base(handle) {}

        /// <summary>
        /// Reached only when the window has no root controller after connection, so a
        /// storyboard-provided root never calls it.
        /// </summary>
        protected virtual UIViewController CreateRootViewController(UIWindowScene scene)
        {
            throw new InvalidOperationException("Specify UISceneStoryboardFile or override CreateRootViewController.");
        }

        protected virtual void OnConnected(UIWindowScene scene, UISceneConnectionOptions options) {}

        public override void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions)
        {
            // Non-window scenes are ignored and get no context.
            if (!(scene is UIWindowScene windowScene)) return;

            var application = UIApplication.SharedApplication as BindableApplication;
            if (application == null || !application.IsInitialized)
                throw new InvalidOperationException("Call application.Initialize(launchOptions) in AppDelegate.FinishedLaunching before connecting the scene.");
            // A context left over from another connected scene means a second scene, which is
            // rejected.
            if (application.SceneContext != null)
                throw new InvalidOperationException("SolmeTix supports one connected UI scene. Disable UIApplicationSupportsMultipleScenes.");

            // A window assigned before connection, for example by a scene storyboard, is reused
            // rather than replaced.
            if (Window == null) Window = new UIWindow(windowScene);
            Window.WindowScene = windowScene;
            _context = SceneContext.Attach(application, windowScene, Window, connectionOptions);
            try
            {
                if (Window.RootViewController == null)
                    Window.RootViewController = CreateRootViewController(windowScene);
                OnConnected(windowScene, connectionOptions);
                Window.MakeKeyAndVisible();
                // The context is marked ready only after the window is key and visible, and before
                // launch URLs, activities and the initial notification response are delivered.
                _context.SetReady();
                if (connectionOptions.UrlContexts != null)
                    foreach (var context in connectionOptions.UrlContexts) IOSIncomingEvents.ReceiveOpenUrl(context);
                if (connectionOptions.UserActivities != null)
                    foreach (var activity in connectionOptions.UserActivities) IOSIncomingEvents.ReceiveUserActivity(activity);
                IOSIncomingEvents.ReceiveNotificationResponse(connectionOptions.NotificationResponse, initial: true);
            }
            catch (Exception e)
            {
                Console.WriteLine("SolmeTix scene connection failed: " + e);
                // Partial setup is undone through the normal disconnect path before rethrowing, so
                // no half-attached context or window remains.
                DidDisconnect(scene);
                throw;
            }
        }

        public override void DidDisconnect(UIScene scene)
        {
            // Null checks make this safe to run twice, once from a failed connection and again
            // from the system.
            _context?.Disconnect();
            _context = null;
            if (Window != null)
            {
                Window.Hidden = true;
                Window.RootViewController = null;
                Window.Dispose();
                Window = null;
            }
        }

        public override void DidBecomeActive(UIScene scene) => _context?.StateChanged(true);
        public override void WillResignActive(UIScene scene) => _context?.StateChanged(false);
        /// <summary>
        /// Foreground and background transitions pass null rather than true or false.
        /// </summary>
        public override void WillEnterForeground(UIScene scene) => _context?.StateChanged(null);
        public override void DidEnterBackground(UIScene scene) => _context?.StateChanged(null);

        public override void OpenUrlContexts(UIScene scene, NSSet<UIOpenUrlContext> urlContexts)
        {
            foreach (var context in urlContexts) IOSIncomingEvents.ReceiveOpenUrl(context);
        }

        public override void ContinueUserActivity(UIScene scene, NSUserActivity userActivity)
            => IOSIncomingEvents.ReceiveUserActivity(userActivity);
    }
}
