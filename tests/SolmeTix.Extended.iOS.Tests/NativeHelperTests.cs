/*
 * Exercises the native helpers on their own: runtime attribute resolvers, the stack of current
 * linkers, associated objects, adding and injecting Objective-C methods, and navigation calls with
 * completion callbacks. The method tests keep static state, Calls and _injector, because the
 * native callbacks are static methods that can reach no instance.
 */
using Foundation;
using ObjCRuntime;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class NativeHelperTests
{
    [Fact]
    public void RuntimeAttributesAreStoredAndResolvedNewestFirst()
    {
        _ = App;
        var order = new List<string>();
        // Two resolvers are registered for the same key. The expected log "second dark", "first
        // dark" shows they run newest first, and the value is also kept as an associated object.
        LayoutAttributesHelper.RegisterCustomResolver(new Resolver<UIView, NSString>("Shade", (v, s) => order.Add("first " + s)));
        LayoutAttributesHelper.RegisterCustomResolver(new Resolver<UIView, NSString>("Shade", (v, s) => order.Add("second " + s)));
        var view = new UIView(new CoreGraphics.CGRect(0, 0, 100, 50));
        view.SetValueForKey(new NSString("dark"), new NSString("Shade"));
        Assert.Equal(["second dark", "first dark"], order);
        Assert.Equal("dark", view.GetAssociatedObject<NSString>("Shade").ToString());

        // The "AddView" attribute names a view class. An instance of it is added as the only
        // subview, framed to the host view's bounds.
        view.SetValueForKey(new NSString("AddedView"), new NSString("AddView"));
        var added = Assert.IsType<AddedView>(Assert.Single(view.Subviews));
        Assert.Equal(view.Bounds, added.Frame);
    }

    [Fact]
    public void LinkingRegistrationsStack()
    {
        var (a, b) = (new ViewFrameLinker(), new ViewFrameLinker());
        // Registrations nest: disposing the inner one restores the outer linker, and disposing the
        // last leaves no current linker.
        using (new LinkingRegistrator.StackRegistration(a))
        {
            using (new LinkingRegistrator.StackRegistration(b)) Assert.Same(b, LinkingRegistrator.CurrentLinker);
            Assert.Same(a, LinkingRegistrator.CurrentLinker);
        }
        Assert.Null(LinkingRegistrator.CurrentLinker);
    }

    [Fact]
    public void AssociatedObjectsRoundTripAndClear()
    {
        _ = App;
        var owner = new NSObject();
        var value = new NSString("v");
        owner.SetAssociatedObject("plain", value);
        // The wrapped variant stores a managed object. Reading it back as the wrong type throws
        // InvalidCastException, and setting null clears either kind.
        owner.SetWrappedAssociatedObject("wrapped", new List<int> { 1 });
        owner.SetAssociatedObject(new NSString("keyed"), value);
        Assert.Same(value, owner.GetAssociatedObject<NSString>("plain"));
        Assert.Same(value, owner.GetAssociatedObject<NSString>(new NSString("keyed")));
        Assert.Equal([1], owner.GetWrappedAssociatedObject<List<int>>("wrapped"));
        Assert.Throws<InvalidCastException>(() => owner.GetWrappedAssociatedObject<string>("wrapped"));
        owner.SetAssociatedObject("plain", null);
        owner.SetWrappedAssociatedObject("wrapped", null);
        Assert.Null(owner.GetAssociatedObject<NSString>("plain"));
        Assert.Null(owner.GetWrappedAssociatedObject<List<int>>("wrapped"));
    }

    /// <summary>
    /// A block-backed implementation receives its block first, then self, the sender and the event.
    /// </summary>
    delegate void Captured(NativeHandle block, NativeHandle self, NativeHandle sender, NativeHandle ev);
    /// <summary>
    /// Follows the Objective-C method call shape: self, the selector, then the arguments.
    /// </summary>
    [MonoNativeFunctionWrapper] delegate void Original(NativeHandle self, NativeHandle selector, NativeHandle sender, NativeHandle ev);
    static readonly List<string> Calls = new();
    /// <summary>
    /// Static so that Injected can call the implementation it replaced.
    /// </summary>
    static MethodInjector _injector;
    static void Added(NativeHandle block, NativeHandle self, NativeHandle sender, NativeHandle ev)
        => Calls.Add("added " + self.OfType<UILabel>().Text + " from " + sender.OfType<UILabel>()?.Text);
    static void Injected(NativeHandle block, NativeHandle self, NativeHandle sender, NativeHandle ev)
    {
        Calls.Add("before");
        ((Original)_injector.Original)(self, _injector.SelectorHandle, sender, ev);
    }
    /// <summary>
    /// Kept in static fields so the delegates stay alive while native code holds pointers to them.
    /// </summary>
    static readonly Captured AddedDelegate = Added, InjectedDelegate = Injected;

    [Fact]
    public void AnAddedMethodAnswersSendActionAndAnInjectedOneRunsForEveryInstance()
    {
        _ = App;
        var (a, b) = (new UILabel { Text = "a" }, new UILabel { Text = "b" });
        new MethodAdder(nameof(UILabel), "ping:event:", AddedDelegate);
        // Target a and sender b log "added a from b". The call returns true because UILabel now
        // answers the selector.
        Assert.True(UIApplication.SharedApplication.SendAction(new Selector("ping:event:"), a, b, null));
        // Once injected, every instance logs "before" and then runs the added method. A null
        // sender leaves an empty name, which gives "added a from ".
        _injector = new MethodInjector(nameof(UILabel), "ping:event:", typeof(Original), InjectedDelegate);
        UIApplication.SharedApplication.SendAction(new Selector("ping:event:"), b, a, null);
        UIApplication.SharedApplication.SendAction(new Selector("ping:event:"), a, null, null);
        Assert.Equal(["added a from b", "before", "added b from a", "before", "added a from "], Calls);
    }

    [Fact]
    public void CompletionOverloadsRunAfterTheTransition()
    {
        using var scene = new Scene();
        OnMain(() =>
        {
            var nav = scene.Navigation;
            var (a, b, c) = (new UIViewController(), new UIViewController(), new UIViewController());
            var done = new List<int>();
            // Each completion records the stack depth after its transition: push gives 1, 2, 3,
            // pop gives 2, pop to a gives 1, and pop to root after re-pushing b gives 1 again. The
            // push with a null completion adds nothing.
            nav.PushViewController(a, true, () => done.Add(nav.ViewControllers.Length));
            nav.PushViewController(b, false, () => done.Add(nav.ViewControllers.Length));
            nav.PushViewController(c, true, () => done.Add(nav.ViewControllers.Length));
            nav.PopViewController(true, () => done.Add(nav.ViewControllers.Length));
            nav.PopToViewController(a, false, () => done.Add(nav.ViewControllers.Length));
            nav.PushViewController(b, false, null);
            nav.PopToRootViewController(true, () => done.Add(nav.ViewControllers.Length));
            Assert.Equal([1, 2, 3, 2, 1, 1], done);
        });
    }
}
