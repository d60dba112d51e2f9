// Stand-in for the SolmeTix framework: message bus, UI dispatching, keyboard and incoming-event
// helpers, UIKit helpers, logging and analytics.
using Foundation;
using SolmeTix.iOS;
using UIKit;
using UserNotifications;

namespace SolmeTix
{
    public interface ISubscribtionToken { }

    public static class GlobalMessageBus
    {
        sealed class Token(Type type, Delegate handler) : ISubscribtionToken
        {
            public readonly Type Type = type;
            public readonly Delegate Handler = handler;
        }

        static readonly List<Token> _tokens = new();

        public static ISubscribtionToken SubscribeOn<T>(Action<T> handler)
        {
            var token = new Token(typeof(T), handler);
            lock (_tokens) _tokens.Add(token);
            return token;
        }

        public static void Unsubscribe(ISubscribtionToken token) { lock (_tokens) _tokens.Remove(token as Token); }

        public static void Publish<T>(T message)
        {
            Token[] matching;
            lock (_tokens) matching = _tokens.Where(t => t.Type == typeof(T)).ToArray();
            foreach (var t in matching) ((Action<T>)t.Handler)(message);
        }
    }

    // Incoming URLs, user activities and notification responses, delivered through the UI
    // dispatcher; they wait while there is none.
    public static class IOSIncomingEvents
    {
        static Action<Action> _dispatcher;
        static readonly List<Action> _waiting = new();

        public static event Action<NSUrl> OpenUrlReceived;
        public static event Action<NSUserActivity> UserActivityReceived;
        public static event Action<UNNotificationResponse, bool> NotificationResponseReceived;

        public static void SetUiDispatcher(Action<Action> dispatcher)
        {
            _dispatcher = dispatcher;
            var waiting = _waiting.ToArray();
            _waiting.Clear();
            foreach (var w in waiting) dispatcher(w);
        }

        public static void ClearUiDispatcher() => _dispatcher = null;

        public static void ReceiveOpenUrl(UIOpenUrlContext context) => Deliver(() => OpenUrlReceived?.Invoke(context.Url));
        public static void ReceiveUserActivity(NSUserActivity activity) => Deliver(() => UserActivityReceived?.Invoke(activity));
        public static void ReceiveNotificationResponse(UNNotificationResponse response, bool initial = false)
        {
            if (response != null) Deliver(() => NotificationResponseReceived?.Invoke(response, initial));
        }

        static void Deliver(Action action)
        {
            if (_dispatcher != null) _dispatcher(action);
            else _waiting.Add(action);
        }
    }

    public static class Log
    {
        public static event Action<string> Written;
        public static void Message(string message)
        {
            Console.WriteLine(message);
            Written?.Invoke(message);
        }
    }

    public static class Analytics
    {
        public static void LogDialogResult<T>(T result, object model, string message, string title)
            => Log.Message($"ANALYTICS dialog \"{title}\" \"{message}\" on {model?.GetType().Name ?? "none"}: {result}");
    }

    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();
        public static string CutWhenEndsWith(this string value, string suffix)
            => value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? value[..^suffix.Length] : value;
        public static T[] CreateSubArray<T>(this T[] items, uint start, uint length) => items.Skip((int)start).Take((int)length).ToArray();
        public static int IndexOf<T>(this T[] items, T item) => Array.IndexOf(items, item);
    }

    public static class UIKitHelpers
    {
        // The top of what the window shows: presented controllers first, then the top of a
        // navigation stack or the selected tab.
        public static UIViewController TopmostViewController(this UIWindow window)
        {
            var c = window.RootViewController;
            while (c != null)
            {
                var next = c.PresentedViewController != c.ParentViewController?.PresentedViewController ? c.PresentedViewController
                    : c is UINavigationController n ? n.TopViewController
                    : c is UITabBarController t ? t.SelectedViewController : null;
                if (next == null) return c;
                c = next;
            }
            return null;
        }

        public static UINavigationController TopNavigationController(this UIWindow window)
        {
            UINavigationController found = null;
            for (var c = window.RootViewController; c != null; c = c.PresentedViewController)
            {
                if (c is UINavigationController n) found = n;
                else if (c is UITabBarController { SelectedViewController: UINavigationController s }) found = s;
            }
            return found;
        }

        public static void AddViewWithFillParentConstraints(this UIView parent, UIView child)
        {
            child.Frame = parent.Bounds;
            parent.AddSubview(child);
        }
    }
}

namespace SolmeTix.iOS
{
    public static class IOSWindowResolver
    {
        public static UIWindow GetWindow(UIViewController controller) => controller.IsViewLoaded ? controller.View.Window : null;
    }
}

namespace SolmeTix.Helpers
{
    public static class ViewControllerHelpers
    {
        public static UIWindow GetWindow(this UIViewController controller) => IOSWindowResolver.GetWindow(controller);

        public static void RemoveViewControllersAndChildrenFromParentCascaded(this UIViewController controller)
        {
            foreach (var child in controller.ChildViewControllers)
            {
                child.RemoveViewControllersAndChildrenFromParentCascaded();
                child.WillMoveToParentViewController(null);
                if (child.IsViewLoaded) child.View.RemoveFromSuperview();
                child.RemoveFromParentViewController();
            }
        }
    }
}

namespace SolmeTix.Helpers.iOS
{
    // Raises KeyboardNotificationReceived for every keyboard will-show and will-hide notification.
    public static class KeyboardHelper
    {
        public static event Action<UIKeyboardEventArgs, bool> KeyboardNotificationReceived;

        static KeyboardHelper()
        {
            UIKeyboard.Notifications.ObserveWillShow((_, e) => KeyboardNotificationReceived?.Invoke(e, true));
            UIKeyboard.Notifications.ObserveWillHide((_, e) => KeyboardNotificationReceived?.Invoke(e, false));
        }
    }
}

namespace SolmeTix.TaskDispatching
{
    public static class TaskDispatchingExtensions
    {
        // Runs the action on the main thread once the task has run to completion.
        public static void OnCompletedOnUI(this Task task, Action action)
            => task.ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) UIApplication.SharedApplication.BeginInvokeOnMainThread(action); });
    }
}
