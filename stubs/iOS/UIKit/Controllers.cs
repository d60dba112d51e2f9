// Stand-in for iOS's UIKit view controllers: view loading, containment, navigation and tab stacks,
// presentation, alerts and storyboards, with the appearance callbacks in UIKit's order.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit;

public enum UIModalPresentationStyle { Popover = 7, None = -1, Automatic = -2 }
public enum UIPopoverArrowDirection : ulong { }
public enum UIAlertControllerStyle { Alert = 1 }
public enum UIAlertActionStyle { Default, Cancel }

public interface IUIViewControllerTransitionCoordinatorContext { }
public interface IUIViewControllerTransitionCoordinator
{
    bool AnimateAlongsideTransition(Action<IUIViewControllerTransitionCoordinatorContext> animate, Action<IUIViewControllerTransitionCoordinatorContext> completion);
}

// Transitions finish at once: the controllers that leave or join what windows show get UIKit's
// will/did disappear and appear callbacks around the change.
static class Appearance
{
    internal static void Change(Action change)
    {
        var before = Visible();
        change();
        var after = Visible();
        var gone = before.Except(after).ToList();
        var come = after.Except(before).ToList();
        foreach (var c in gone) c.ViewWillDisappear(true);
        foreach (var c in come) { _ = c.View; c.ViewWillAppear(true); }
        foreach (var c in gone) c.ViewDidDisappear(true);
        foreach (var c in come) c.ViewDidAppear(true);
    }

    static List<UIViewController> Visible()
    {
        var list = new List<UIViewController>();
        UIWindow[] windows;
        lock (UIWindow.All) windows = UIWindow.All.Where(w => !w.Hidden && w.RootViewController != null).ToArray();
        foreach (var w in windows) Walk(w.RootViewController, list);
        return list;
    }

    static void Walk(UIViewController c, List<UIViewController> list)
    {
        if (c == null || list.Contains(c)) return;
        list.Add(c);
        foreach (var child in c.VisibleChildren) Walk(child, list);
        Walk(c.OwnPresented, list);
    }
}

public class UIViewController : UIResponder
{
    UIView _view;
    internal UIViewController OwnPresented;
    UINavigationItem _navigationItem;
    UITabBarItem _tabBarItem;
    UIPopoverPresentationController _popover;

    public UIViewController() { }
    protected internal UIViewController(NativeHandle handle) : base(handle) { }

    public UIView View
    {
        get
        {
            if (_view == null)
            {
                LoadView();
                // A view that LoadView did not provide gets a fixed 390 by 844 frame here. UIKit
                // sizes the default view to the screen.
                _view ??= new UIView(new CGRect(0, 0, 390, 844));
                _view.OwningController = this;
                ViewDidLoad();
            }
            return _view;
        }
        set { _view = value; if (value != null) value.OwningController = this; }
    }
    public bool IsViewLoaded => _view != null;
    public string Title { get; set; }
    public override UIResponder NextResponder => (UIResponder)_view?.Superview ?? ParentViewController;

    public virtual void LoadView() { }
    public virtual void ViewDidLoad() => Runtime.Send(this, "viewDidLoad", declaringClass: typeof(UIViewController));
    public virtual void ViewWillAppear(bool animated) => Runtime.Send(this, "viewWillAppear:", animated ? 1 : 0, declaringClass: typeof(UIViewController));
    public virtual void ViewDidAppear(bool animated) => Runtime.Send(this, "viewDidAppear:", animated ? 1 : 0, declaringClass: typeof(UIViewController));
    public virtual void ViewWillDisappear(bool animated) => Runtime.Send(this, "viewWillDisappear:", animated ? 1 : 0, declaringClass: typeof(UIViewController));
    public virtual void ViewDidDisappear(bool animated) => Runtime.Send(this, "viewDidDisappear:", animated ? 1 : 0, declaringClass: typeof(UIViewController));
    public virtual void DidMoveToParentViewController(UIViewController parent) => Runtime.Send(this, "didMoveToParentViewController:", parent?.Handle ?? IntPtr.Zero, declaringClass: typeof(UIViewController));
    public virtual void WillMoveToParentViewController(UIViewController parent) { }
    public virtual void ViewDidLayoutSubviews() { }

    public UINavigationItem NavigationItem => _navigationItem ??= new UINavigationItem();
    public UITabBarItem TabBarItem { get => _tabBarItem ??= new UITabBarItem(); set => _tabBarItem = value; }

    public UIViewController ParentViewController { get; internal set; }
    public UIViewController PresentingViewController { get; private set; }
    public UIViewController PresentedViewController => OwnPresented ?? ParentViewController?.PresentedViewController;
    public UINavigationController NavigationController
    {
        get { for (var p = ParentViewController; p != null; p = p.ParentViewController) if (p is UINavigationController n) return n; return null; }
    }
    public virtual UIViewController[] ChildViewControllers => [];
    internal virtual IEnumerable<UIViewController> VisibleChildren => [];
    internal virtual void RemoveChild(UIViewController child) { }

    public void RemoveFromParentViewController()
    {
        if (ParentViewController == null) return;
        ParentViewController.RemoveChild(this);
        ParentViewController = null;
        DidMoveToParentViewController(null);
    }

    public bool IsBeingPresented { get; private set; }
    public bool IsBeingDismissed { get; private set; }
    public UIModalPresentationStyle ModalPresentationStyle { get; set; } = UIModalPresentationStyle.Automatic;
    public bool ModalPresentationCapturesStatusBarAppearance { get; set; }
    public CGSize PreferredContentSize { get; set; }
    public UIPopoverPresentationController PopoverPresentationController
        => ModalPresentationStyle == UIModalPresentationStyle.Popover ? _popover ??= new UIPopoverPresentationController(this) : null;
    /// <summary>
    /// Always null in this stub, because transitions finish at once. UIKit returns a coordinator
    /// while an animated transition is running.
    /// </summary>
    public IUIViewControllerTransitionCoordinator GetTransitionCoordinator() => null;

    public virtual void PresentViewController(UIViewController controller, bool animated, Action completion)
    {
        var presenter = this;
        while (presenter.ParentViewController != null) presenter = presenter.ParentViewController;
        if (presenter.OwnPresented != null)
        {
            Console.WriteLine($"Warning: Attempt to present {controller.GetType().Name} on {presenter.GetType().Name} which is already presenting.");
            return;
        }
        if (controller.PresentingViewController != null)
            throw new ObjCException("Application tried to present modally a view controller that is already being presented.");
        _ = controller.View;
        var host = presenter.IsViewLoaded ? presenter.View.Window : null;
        // On a phone's compact width a popover shows full screen unless its delegate answers None.
        var popover = controller._popover?.Delegate is NSObject d && d.RespondsToSelector(new Selector("adaptivePresentationStyleForPresentationController:"))
            && (int)Runtime.Send(d, "adaptivePresentationStyleForPresentationController:", controller._popover.Handle) == (int)UIModalPresentationStyle.None;
        controller.IsBeingPresented = true;
        Appearance.Change(() =>
        {
            presenter.OwnPresented = controller;
            controller.PresentingViewController = presenter;
            var content = controller.View;
            if (popover)
                for (var i = 0; i < 3; i++) { var wrapper = new UIView(content.Frame); wrapper.AddSubview(content); content = wrapper; }
            host?.AddSubview(content);
        });
        controller.IsBeingPresented = false;
        // The animated flag is ignored: the appearance callbacks and the completion have all run
        // before this method returns. UIKit finishes an animated presentation and calls the
        // completion later.
        completion?.Invoke();
    }

    public virtual void DismissViewController(bool animated, Action completion)
    {
        var target = PresentedViewController;
        if (target == null)
            for (var c = this; c != null && target == null; c = c.ParentViewController)
                if (c.PresentingViewController != null) target = c;
        if (target == null) return;
        var presenter = target.PresentingViewController;
        target.IsBeingDismissed = true;
        Appearance.Change(() =>
        {
            presenter.OwnPresented = null;
            target.PresentingViewController = null;
            var content = target.View;
            while (content.Superview != null && content.Superview is not UIWindow) content = content.Superview;
            content.RemoveFromSuperview();
        });
        target.IsBeingDismissed = false;
        // As with presenting, animated is ignored here, and the completion runs before the method
        // returns rather than after an animation.
        completion?.Invoke();
    }
}

public class UIPresentationController : NSObject
{
    internal UIPresentationController(UIViewController presented) { PresentedViewController = presented; }
    public UIViewController PresentedViewController { get; }
}

public interface IUIPopoverPresentationControllerDelegate { }

public class UIPopoverPresentationController : UIPresentationController
{
    internal UIPopoverPresentationController(UIViewController presented) : base(presented) { }
    public UIPopoverArrowDirection PermittedArrowDirections { get; set; }
    public UIView SourceView { get; set; }
    public CGRect SourceRect { get; set; }
    public IUIPopoverPresentationControllerDelegate Delegate { get; set; }
    public bool CanOverlapSourceViewRect { get; set; }
    public UIEdgeInsets PopoverLayoutMargins { get; set; }
    public UIColor BackgroundColor { get; set; }
}

public class UINavigationController : UIViewController
{
    List<UIViewController> _stack = new();
    readonly UIView _container = new(new CGRect(0, 0, 390, 844));

    public UINavigationController() : this(null, null) { }
    public UINavigationController(UIViewController rootViewController) : this() { SetViewControllers([rootViewController], false); }
    /// <summary>
    /// toolbarType is ignored in this stub. UIKit builds the navigation controller's toolbar from
    /// that class.
    /// </summary>
    public UINavigationController(Type navigationBarType, Type toolbarType)
    {
        NavigationBar = navigationBarType == null ? new UINavigationBar() : (UINavigationBar)Activator.CreateInstance(navigationBarType);
        InteractivePopGestureRecognizer = new UIGestureRecognizer(() => PopViewController(true));
    }
    /// <summary>
    /// The coder is ignored, so nothing is decoded from the archive. UIKit restores the
    /// controller's state from it.
    /// </summary>
    public UINavigationController(NSCoder coder) : this() { }
    protected internal UINavigationController(NativeHandle handle) : base(handle)
    {
        NavigationBar = new UINavigationBar();
        InteractivePopGestureRecognizer = new UIGestureRecognizer(() => PopViewController(true));
    }

    public UINavigationBar NavigationBar { get; }
    public UIGestureRecognizer InteractivePopGestureRecognizer { get; }
    public UIViewController[] ViewControllers { get => _stack.ToArray(); set => SetViewControllers(value, false); }
    public UIViewController TopViewController => _stack.LastOrDefault();
    public UIViewController VisibleViewController => OwnPresented ?? TopViewController;
    public override UIViewController[] ChildViewControllers => _stack.ToArray();
    internal override IEnumerable<UIViewController> VisibleChildren => _stack.Count == 0 ? [] : [_stack[^1]];
    internal override void RemoveChild(UIViewController child) { _stack.Remove(child); ShowTop(); }

    public override void LoadView()
    {
        View = new UIView(new CGRect(0, 0, 390, 844));
        View.AddSubview(_container);
        ShowTop();
    }

    void ShowTop()
    {
        foreach (var v in _container.Subviews) v.RemoveFromSuperview();
        if (IsViewLoaded && TopViewController is { } top) { top.View.Frame = _container.Bounds; _container.AddSubview(top.View); }
    }

    public virtual void SetViewControllers(UIViewController[] controllers, bool animated)
    {
        var removed = _stack.Except(controllers).ToList();
        var added = controllers.Except(_stack).ToList();
        foreach (var a in added) { if (a.ParentViewController != null) a.RemoveFromParentViewController(); a.WillMoveToParentViewController(this); }
        foreach (var r in removed) r.WillMoveToParentViewController(null);
        Appearance.Change(() =>
        {
            _stack = controllers.ToList();
            foreach (var a in added) a.ParentViewController = this;
            ShowTop();
        });
        foreach (var r in removed) { r.ParentViewController = null; r.DidMoveToParentViewController(null); }
        foreach (var a in added) a.DidMoveToParentViewController(this);
    }

    public virtual void PushViewController(UIViewController viewController, bool animated)
        => SetViewControllers([.. _stack, viewController], animated);

    public virtual UIViewController PopViewController(bool animated)
    {
        if (_stack.Count <= 1) return null;
        var top = _stack[^1];
        SetViewControllers(_stack.Take(_stack.Count - 1).ToArray(), animated);
        return top;
    }

    public virtual UIViewController[] PopToViewController(UIViewController viewController, bool animated)
    {
        var index = _stack.IndexOf(viewController);
        if (index < 0) throw new ObjCException("Tried to pop to a view controller that doesn't exist.");
        var popped = _stack.Skip(index + 1).ToArray();
        SetViewControllers(_stack.Take(index + 1).ToArray(), animated);
        return popped;
    }

    public virtual UIViewController[] PopToRootViewController(bool animated)
        => _stack.Count == 0 ? [] : PopToViewController(_stack[0], animated);
}

public class UITabBarSelectionEventArgs(UIViewController viewController) : EventArgs
{
    public UIViewController ViewController { get; } = viewController;
}

public class UITabBarController : UIViewController
{
    UIViewController[] _controllers;
    nint _selected;
    readonly UIView _container = new(new CGRect(0, 0, 390, 794));

    public UITabBar TabBar { get; } = new();
    public event EventHandler<UITabBarSelectionEventArgs> ViewControllerSelected;
    public override UIViewController[] ChildViewControllers => _controllers?.ToArray() ?? [];
    internal override IEnumerable<UIViewController> VisibleChildren => SelectedViewController is { } s ? [s] : [];
    internal override void RemoveChild(UIViewController child) { _controllers = _controllers?.Where(c => c != child).ToArray(); }

    public override void LoadView()
    {
        View = new UIView(new CGRect(0, 0, 390, 844));
        View.AddSubview(_container);
        View.AddSubview(TabBar);
        ShowSelected();
    }

    void ShowSelected()
    {
        foreach (var v in _container.Subviews) v.RemoveFromSuperview();
        if (IsViewLoaded && SelectedViewController is { } s) _container.AddSubview(s.View);
    }

    public UIViewController[] ViewControllers
    {
        get => _controllers;
        set
        {
            var old = _controllers ?? [];
            var added = (value ?? []).Except(old).ToList();
            var removed = old.Except(value ?? []).ToList();
            foreach (var a in added) { if (a.ParentViewController != null) a.RemoveFromParentViewController(); a.WillMoveToParentViewController(this); }
            Appearance.Change(() =>
            {
                _controllers = value;
                foreach (var a in added) a.ParentViewController = this;
                if (_selected >= (value?.Length ?? 0)) _selected = 0;
                ShowSelected();
            });
            foreach (var r in removed) { r.ParentViewController = null; r.DidMoveToParentViewController(null); }
            foreach (var a in added) a.DidMoveToParentViewController(this);
        }
    }

    public UIViewController SelectedViewController => _controllers != null && _selected < _controllers.Length ? _controllers[_selected] : null;

    public nint SelectedIndex
    {
        get => _selected;
        set => Appearance.Change(() => { _selected = value; ShowSelected(); });
    }

    // A tab the user taps: it is selected, then the selection is announced.
    internal void Tap(int index)
    {
        SelectedIndex = index;
        ViewControllerSelected?.Invoke(this, new UITabBarSelectionEventArgs(SelectedViewController));
    }
}

public class UIAlertAction : NSObject
{
    internal Action<UIAlertAction> Handler;
    public string Title { get; private set; }
    public UIAlertActionStyle Style { get; private set; }
    public static UIAlertAction Create(string title, UIAlertActionStyle style, Action<UIAlertAction> handler)
        => new() { Title = title, Style = style, Handler = handler };
}

public class UIAlertController : UIViewController
{
    readonly List<UIAlertAction> _actions = new();
    public string Message { get; set; }
    public UIAlertAction[] Actions => _actions.ToArray();
    public static UIAlertController Create(string title, string message, UIAlertControllerStyle preferredStyle)
        => new() { Title = title, Message = message };
    public void AddAction(UIAlertAction action) => _actions.Add(action);

    // A button the user taps: the alert goes away, then the action's handler runs.
    internal void Tap(string title)
    {
        var action = _actions.First(a => a.Title == title);
        DismissViewController(true, null);
        action.Handler?.Invoke(action);
    }
}

public class UIStoryboard : NSObject
{
    readonly string _path;
    UIStoryboard(string path) { _path = path; }

    public static UIStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
    {
        var path = Path.Combine((storyboardBundleOrNil ?? NSBundle.MainBundle).BundlePath, name + ".storyboard");
        // A storyboard that does not exist gives null in this stub. UIKit raises an exception for
        // a storyboard name it cannot find.
        return File.Exists(path) ? new UIStoryboard(path) : null;
    }

    public UIViewController InstantiateInitialViewController()
    {
        return NSBundle.CreateNamed(_path) as UIViewController;
    }
}

public class UINib : NSObject
{
    readonly string _name;
    UINib(string name) { _name = name; }
    /// <summary>
    /// The bundle argument is ignored, and Instantiate always loads from the main bundle. UIKit
    /// loads the nib from the given bundle.
    /// </summary>
    public static UINib FromName(string name, NSBundle bundleOrNil) => new(name);
    public NSObject[] Instantiate(NSObject ownerOrNil, NSDictionary optionsOrNil)
    {
        var items = NSBundle.MainBundle.LoadNib(_name, ownerOrNil, optionsOrNil);
        return Enumerable.Range(0, (int)items.Count).Select(i => items.GetItem<NSObject>((nuint)i)).ToArray();
    }
}
