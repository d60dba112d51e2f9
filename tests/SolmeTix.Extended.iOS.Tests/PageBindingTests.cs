/*
 * Covers how a page controller gets its view model, binds its views by frame path and later lets
 * them go. The tests follow a page through instantiation by view model type, a supplied view model
 * and bundle, removal and dismissal, opting out, and the linker's explicit links and contexts. The
 * lifecycle order is read from the Calls log on RecordingPageVM.
 */
using Foundation;
using SolmeTix.Extended.Core;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class PageBindingTests
{
    [Fact]
    public void APageMadeForAViewModelTypeBindsItsViewsByFrameName()
    {
        using var scene = new Scene();
        var controller = OnMain(() => (FormViewController)iOSPageHelper.InstantiatePageViewController<FormPageVM>());
        OnMain(() => scene.Navigation.PushViewController(controller, false));
        OnMain(() =>
        {
            var vm = (FormPageVM)controller.GetViewModel();
            Assert.Same(vm, controller.GetBindedFrame());
            Assert.Same(vm.Title, controller.TitleLabel.GetBindedFrame());
            Assert.Same(vm.Form.Name, controller.NameField.GetBindedFrame());
            // BarButtonView is reachable only through the bar button item, yet it is still bound
            // to Form.
            Assert.Same(vm.Form, controller.BarButtonView.GetBindedFrame());
            Assert.Same(vm, App.CurrentPageVM);
            Assert.Equal("resume", vm.Calls.Last());
        });
    }

    [Fact]
    public void AGivenViewModelAndBundleReachTheViewModelBeforeBinding()
    {
        using var scene = new Scene();
        var vm = new FormPageVM();
        var bundle = PageHelper.CreateBundle();
        var controller = OnMain(() =>
        {
            var c = new FormViewController();
            c.SetViewModel(vm);
            c.SetBundle(bundle);
            // A view bound by hand before the push does not prevent the page binding.
            c.NameField.Bind(vm.Form.Name);
            return c;
        });
        OnMain(() => scene.Navigation.PushViewController(controller, false));
        Assert.Same(bundle, vm.Passed);
        // The bundle is passed before the page resumes, and it is the same instance that was given
        // to the controller.
        Assert.Equal(["pass", "resume"], vm.Calls);
        Assert.Same(vm, OnMain(() => controller.GetBindedFrame()));

        var other = new FormPageVM();
        // Setting another view model on a loaded controller rebinds the title label to the new
        // view model's Title.
        OnMain(() => controller.SetViewModel(other));
        Assert.Same(other, OnMain(() => controller.TitleLabel.GetBindedFrame() is TextFrame t && t == other.Title ? other : null));
    }

    [Fact]
    public void PagesPauseAndAreUnboundWhenRemovedOrDismissed()
    {
        using var scene = new Scene();
        var (first, second, modal) = OnMain(() => (iOSPageHelper.InstantiatePageViewController<FirstPageVM>(),
            iOSPageHelper.InstantiatePageViewController<SecondPageVM>(), iOSPageHelper.InstantiatePageViewController<FormPageVM>()));
        OnMain(() => scene.Navigation.SetViewControllers([first, second], false));
        var secondVM = (RecordingPageVM)OnMain(() => second.GetViewModel());
        OnMain(() => scene.Navigation.PopViewController(false));
        // Popping pauses the removed page and unbinds it, while the page below stays bound.
        Assert.Equal(["resume", "pause"], secondVM.Calls);
        Assert.False(OnMain(() => second.IsViewBinded()));
        Assert.True(OnMain(() => first.IsViewBinded()));

        OnMain(() => first.PresentViewController(modal, false, null));
        Assert.True(OnMain(() => modal.IsViewBinded()));
        // A presented page is bound only while it is presented.
        OnMain(() => modal.DismissViewController(false, null));
        Assert.False(OnMain(() => modal.IsViewBinded()));
        Assert.True(OnMain(() => first.IsViewBinded()));
    }

    /// <summary>
    /// IgnoreBindingInject opts a controller out even though it has [View] and a view model.
    /// </summary>
    [IgnoreBindingInject, View]
    public class IgnoredViewController : UIViewController { }

    [Fact]
    public void IgnoredControllersAndUnknownViewModelTypesStayUnbound()
    {
        using var scene = new Scene();
        var (ignored, unknown) = OnMain(() =>
        {
            var i = new IgnoredViewController();
            i.SetViewModel(new FirstPageVM());
            var u = new FirstViewController();
            // A VMType name that resolves to no type leaves the controller unbound.
            u.SetAssociatedObject(AssociatingKeys.VMType, new NSString("NoSuchPageVM"));
            return (i, u);
        });
        OnMain(() => scene.Navigation.SetViewControllers([ignored, unknown], false));
        // The ignored controller sits under another one and is not visible, so its view is loaded
        // here to show that loading alone does not bind it.
        OnMain(() => { _ = ignored.View; });
        Assert.False(OnMain(() => ignored.IsViewBinded()));
        Assert.False(OnMain(() => unknown.IsViewBinded()));
    }

    [Fact]
    public void TheLinkerBindsLinksExtraParametersAndOneContextAtATime()
    {
        using var scene = new Scene();
        var controller = OnMain(() => (FormViewController)iOSPageHelper.InstantiatePageViewController<FormPageVM>());
        OnMain(() => scene.Navigation.PushViewController(controller, false));
        OnMain(() =>
        {
            var vm = (FormPageVM)controller.GetViewModel();
            var linked = new UILabel();
            var extra = new UILabel();
            // A link takes a frame path, or a list of names that is checked here with "Missing"
            // supplied through ExtraParameters after the context was unbound.
            controller.AddLink(linked, "Form");
            controller.AddLink(extra, ["Missing", "Name"]);
            var linker = controller.GetLinker();
            linker.UnbindContext();
            linker.ExtraParameters["Missing"] = vm.Title;
            linker.BindContext(vm);
            Assert.Same(vm.Form, linked.GetBindedFrame());
            Assert.Same(vm.Title, extra.GetBindedFrame());
            linker.RebindCurrentContext();
            Assert.Same(vm.Title, extra.GetBindedFrame());
            // Binding a second context while one is bound throws. Unbinding clears the links and
            // the extra parameters.
            Assert.Throws<Exception>(() => linker.BindContext(new FormPageVM()));
            linker.UnbindContext();
            Assert.False(linked.IsViewBinded());
            Assert.Empty(linker.ExtraParameters);
        });
    }
}
