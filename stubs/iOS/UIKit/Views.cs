// Stand-in for iOS's UIKit views: responders with a first responder, the view tree and windows,
// text inputs that raise the keyboard notifications, plain appearance values.
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit;

public struct UIEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
{
    public nfloat Top = top, Left = left, Bottom = bottom, Right = right;
    public static readonly UIEdgeInsets Zero = default;
}

public class UIColor : NSObject
{
    readonly string _name;
    UIColor(string name) { _name = name; }
    public static UIColor Clear { get; } = new("clear");
    public CGColor CGColor => new(_name);
}

public class UIEvent : NSObject { }

public class UIResponder : NSObject
{
    static UIResponder _first;
    static bool _handingOver;

    public UIResponder() { }
    protected UIResponder(NSObjectFlag flag) : base(flag) { }
    protected internal UIResponder(NativeHandle handle) : base(handle) { }

    public virtual UIResponder NextResponder => null;
    public virtual bool CanBecomeFirstResponder => false;
    public bool IsFirstResponder => _first == this;
    internal static UIResponder FirstResponder => _first;

    public virtual bool BecomeFirstResponder() => ((int)Runtime.Send(this, "becomeFirstResponder", declaringClass: typeof(UIResponder)) & 0xff) != 0;
    public virtual bool ResignFirstResponder() => ((int)Runtime.Send(this, "resignFirstResponder", declaringClass: typeof(UIResponder)) & 0xff) != 0;

    // UIKit's own becomeFirstResponder / resignFirstResponder; a text input raises the keyboard.
    internal bool NativeBecome()
    {
        if (!CanBecomeFirstResponder) return false;
        if (_first == this) return true;
        var old = _first;
        if (old != null)
        {
            _handingOver = this is IUITextInput;
            try { old.ResignFirstResponder(); } finally { _handingOver = false; }
        }
        _first = this;
        if (this is IUITextInput) UIKeyboard.Post(UIKeyboard.WillShowNotification, this);
        return true;
    }

    internal bool NativeResign()
    {
        if (_first != this) return true;
        // The keyboard starts to hide while its responder is still first.
        if (this is IUITextInput && !_handingOver) UIKeyboard.Post(UIKeyboard.WillHideNotification, this);
        _first = null;
        return true;
    }
}

public interface IUITextInput { }

public class UIView : UIResponder
{
    readonly List<UIView> _subviews = new();
    readonly List<UIGestureRecognizer> _gestures = new();
    CGRect _frame;
    internal UIViewController OwningController;

    public UIView() { }
    public UIView(CGRect frame) { _frame = frame; }

    public virtual CGRect Frame { get => _frame; set => _frame = value; }
    public CGRect Bounds => new(CGPoint.Empty, _frame.Size);
    public UIView[] Subviews => _subviews.ToArray();
    public UIView Superview { get; private set; }
    public virtual UIWindow Window => Superview?.Window;
    public bool Hidden { get; set; }
    public bool ClipsToBounds { get; set; }
    public UIColor BackgroundColor { get; set; }
    public UIColor TintColor { get; set; }
    public CALayer Layer { get; } = new();
    public UIGestureRecognizer[] GestureRecognizers => _gestures.ToArray();
    public override UIResponder NextResponder => (UIResponder)OwningController ?? Superview;

    public void AddSubview(UIView view) => InsertSubview(view, _subviews.Count);
    public void Add(UIView view) => AddSubview(view);
    public void InsertSubview(UIView view, nint index)
    {
        view.RemoveFromSuperview();
        _subviews.Insert((int)Math.Min(index, _subviews.Count), view);
        view.Superview = this;
    }
    public void RemoveFromSuperview()
    {
        Superview?._subviews.Remove(this);
        Superview = null;
    }

    public void AddGestureRecognizer(UIGestureRecognizer recognizer) { _gestures.Add(recognizer); recognizer.View = this; }

    public bool EndEditing(bool force)
    {
        for (UIResponder r = FirstResponder; r is UIView v; r = v.Superview)
            if (v == this) return FirstResponder.ResignFirstResponder();
        return false;
    }

    /// <summary>
    /// The duration is ignored and the changes apply at once; UIKit also runs the block at once but
    /// animates the changes over the duration.
    /// </summary>
    public static void Animate(double duration, Action animation) => animation();
}

public class UIWindow : UIView
{
    internal static readonly List<UIWindow> All = new();
    UIViewController _root;

    public UIWindow() { Hidden = true; lock (All) All.Add(this); }
    /// <summary>
    /// The window gets a fixed 390 by 844 frame rather than being sized to its scene as in UIKit.
    /// </summary>
    public UIWindow(UIWindowScene scene) : this() { WindowScene = scene; Frame = new CGRect(0, 0, 390, 844); }

    public UIWindowScene WindowScene { get; set; }
    public override UIWindow Window => this;
    public bool IsKeyWindow { get; private set; }

    public UIViewController RootViewController
    {
        get => _root;
        set => Appearance.Change(() =>
        {
            if (_root != null && _root.IsViewLoaded && _root.View.Superview == this) _root.View.RemoveFromSuperview();
            _root = value;
            if (value != null) { value.View.Frame = Bounds; AddSubview(value.View); }
        });
    }

    public void MakeKeyAndVisible() => Appearance.Change(() =>
    {
        lock (All) foreach (var w in All) w.IsKeyWindow = false;
        IsKeyWindow = true;
        Hidden = false;
    });

    protected override void Dispose(bool disposing)
    {
        lock (All) All.Remove(this);
        base.Dispose(disposing);
    }
}

public class UIControl : UIView { }

public class UITextField : UIControl, IUITextInput
{
    public override bool CanBecomeFirstResponder => true;
}

public class UITextView : UIScrollView, IUITextInput
{
    public override bool CanBecomeFirstResponder => true;
}

public class UISearchBar : UIView, IUITextInput
{
    public override bool CanBecomeFirstResponder => true;
}

public class UILabel : UIView
{
    public string Text { get; set; }
}

public class UIButton : UIControl { }

public class UIScrollView : UIView
{
    public UIScrollView() { }
    public UIScrollView(CGRect frame) : base(frame) { }
    public CGSize ContentSize { get; set; }
    public CGPoint ContentOffset { get; set; }
    public UIEdgeInsets ContentInset { get; set; }
    public bool Bounces { get; set; } = true;
    public bool ScrollEnabled { get; set; } = true;
    public UIRefreshControl RefreshControl { get; set; }
    public void SetContentOffset(CGPoint offset, bool animated) => ContentOffset = offset;
    /// <summary>
    /// The offset's Y is set to the rect's top even when the rect is already visible, whereas UIKit
    /// scrolls only as far as needed to show the rect, and not at all if it is already shown.
    /// </summary>
    public void ScrollRectToVisible(CGRect rect, bool animated) => ContentOffset = new CGPoint(0, rect.Y);
}

public class UIStackView : UIView
{
    public UIView[] ArrangedSubviews => Subviews;
    /// <summary>
    /// Arranged views are plain subviews here, with no stacking layout; UIKit keeps
    /// ArrangedSubviews as its own list and lays those views out.
    /// </summary>
    public void AddArrangedSubview(UIView view) => AddSubview(view);
}

public class UIRefreshControl : UIControl { }

public interface IUIGestureRecognizerDelegate { }

public class UIGestureRecognizer : NSObject
{
    readonly Action _action;
    public UIGestureRecognizer(Action action) { _action = action; }
    public IUIGestureRecognizerDelegate Delegate { get; set; }
    public UIView View { get; internal set; }
    public bool CancelsTouchesInView { get; set; } = true;

    // A touch the host plays: the delegate may refuse it by gestureRecognizerShouldBegin:.
    internal bool Begin()
    {
        if (Delegate is NSObject d && d.RespondsToSelector(new Selector("gestureRecognizerShouldBegin:"))
            && ((int)Runtime.Send(d, "gestureRecognizerShouldBegin:", Handle) & 0xff) == 0)
            return false;
        _action?.Invoke();
        return true;
    }
}

public class UITapGestureRecognizer(Action action) : UIGestureRecognizer(action) { }

public class UIBarItem : NSObject
{
    public string Title { get; set; }
}

public class UIBarButtonItem : UIBarItem
{
    public UIBarButtonItem(UIView customView) { CustomView = customView; }
    public UIView CustomView { get; set; }
}

public class UITabBarItem : UIBarItem { }

public class UINavigationItem : NSObject
{
    public string Title { get; set; }
    public UIBarButtonItem[] LeftBarButtonItems { get; set; }
    public UIBarButtonItem[] RightBarButtonItems { get; set; }
}

public class UINavigationBar : UIView { }

public class UITabBar : UIView { }

public class UIKeyboardEventArgs(NSNotification notification) : NSNotificationEventArgs(notification)
{
    public CGRect FrameEnd => ((NSValue)Notification.UserInfo[UIKeyboard.FrameEndUserInfoKey]).CGRectValue;
    /// <summary>
    /// This is a fixed 0.25 seconds, where UIKit reads the duration from the notification's user
    /// info.
    /// </summary>
    public double AnimationDuration => 0.25;
}

public static class UIKeyboard
{
    public static readonly NSString WillShowNotification = new("UIKeyboardWillShowNotification");
    public static readonly NSString WillHideNotification = new("UIKeyboardWillHideNotification");
    public static readonly NSString FrameEndUserInfoKey = new("UIKeyboardFrameEndUserInfoKey");
    public static nfloat Height { get; set; } = 300;

    internal static void Post(NSString name, UIResponder responder)
    {
        var window = (responder as UIView)?.Window;
        var bounds = window?.Bounds ?? new CGRect(0, 0, 390, 844);
        var frame = name == WillShowNotification
            ? new CGRect(0, bounds.Height - Height, bounds.Width, Height)
            : new CGRect(0, bounds.Height, bounds.Width, Height);
        NSNotificationCenter.DefaultCenter.PostNotificationName(name, null, new NSDictionary(FrameEndUserInfoKey, NSValue.FromCGRect(frame)));
    }

    public static class Notifications
    {
        public static NSObject ObserveWillShow(NSObject objectToObserve, EventHandler<UIKeyboardEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(WillShowNotification, n => handler(null, new UIKeyboardEventArgs(n)), objectToObserve);
        public static NSObject ObserveWillHide(NSObject objectToObserve, EventHandler<UIKeyboardEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(WillHideNotification, n => handler(null, new UIKeyboardEventArgs(n)), objectToObserve);
        public static NSObject ObserveWillShow(EventHandler<UIKeyboardEventArgs> handler) => ObserveWillShow(null, handler);
        public static NSObject ObserveWillHide(EventHandler<UIKeyboardEventArgs> handler) => ObserveWillHide(null, handler);
    }
}

public interface IUIAlertViewDelegate { }

public class UIAlertView : UIView
{
    public string Title { get; set; }
    public string Message { get; set; }
}
