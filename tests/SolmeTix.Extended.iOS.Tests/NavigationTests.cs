/*
 * Drives the global navigation manager and the per-page managers against a test scene, then checks
 * the result as a compact string. Pages inherit RecordingPageVM, so each test can read the bundle
 * a page received going forward (Passed) or coming back (Returned). Flags passed to ShowView
 * decide whether a page is pushed, replaces the stack, is reused or is presented. When the target
 * of a go-back-to call is not on the stack, the tests expect the new page to be presented over the
 * stack.
 */
using SolmeTix.Extended.Core;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class NavigationTests
{
    static IGlobalNavigationManager Global => Extended.Core.AppContext.NavigationManager;
    /// <summary>
    /// Each controller is written as the first letter of its type name, joined by commas, then "+"
    /// and the presented controller's letter. For example, "F,S+T" means First and Second are on
    /// the stack and Third is presented, and "+F" means an empty stack with First presented.
    /// </summary>
    static string Stack(Scene scene) => OnMain(() => string.Join(",", scene.Navigation.ViewControllers.Select(c => c.GetType().Name[..1]))
        + (scene.Navigation.PresentedViewController is { } p ? "+" + p.GetType().Name[..1] : ""));

    [Fact]
    public void GlobalNavigationPushesAndGoesBackWithABundle()
    {
        using var scene = new Scene();
        // The inflateBundle action fills the bundle that the new page receives. GoBack's bundle
        // reaches the page underneath as Returned.
        OnMain(() => { Global.ShowView<FirstPageVM>(); Global.ShowView<SecondPageVM>(inflateBundle: b => b["id"] = 7); });
        Assert.Equal("F,S", Stack(scene));
        OnMain(() =>
        {
            var second = (RecordingPageVM)Global.CurrentPageVM;
            Assert.IsType<SecondPageVM>(second);
            Assert.Equal(7, second.Passed["id"]);
            Assert.Equal(2, Global.ViewsCount);
            Assert.True(Global.HasAnyView);
            Assert.IsType<SecondViewController>(Global.CurrentView);
            Assert.IsType<FirstViewController>(Global.FindView<FirstPageVM>());
            Assert.Same(second.NavigationManager, Global.CurrentManager);
            Global.GoBack(b => b["done"] = true);
        });
        Assert.Equal("F", Stack(scene));
        Assert.Equal(true, OnMain(() => ((RecordingPageVM)Global.CurrentPageVM).Returned["done"]));
    }

    [Fact]
    public void GlobalShowViewReplacesPresentsAndReusesByFlags()
    {
        using var scene = new Scene();
        // AddToBackStack together with Replace swaps First for Second, leaving "S".
        OnMain(() => { Global.ShowView<FirstPageVM>(); Global.ShowView<SecondPageVM>(NavParams.AddToBackStack | NavParams.Replace); });
        Assert.Equal("S", Stack(scene));
        var second = (RecordingPageVM)OnMain(() => Global.CurrentPageVM);
        // ReplaceButNoAddToBackStack for the page already shown reuses that view model, so the
        // same instance receives the new bundle.
        OnMain(() => Global.ShowView<SecondPageVM>(NavParams.ReplaceButNoAddToBackStack, inflateBundle: b => b["again"] = 1));
        Assert.Equal(1, second.Passed["again"]);
        // NoRule presents Third modally, and the "fade" style is recorded by the test stylization.
        // ViewsCount counts the presented page, giving 2.
        OnMain(() => Global.ShowView<ThirdPageVM>(NavParams.NoRule, new TransitionStyle { Name = "fade" }));
        Assert.Equal("S+T", Stack(scene));
        Assert.Equal(2, OnMain(() => Global.ViewsCount));
        Assert.Equal("fade ThirdViewController", TestModule.Stylization.Styled.Last());
        OnMain(() => Global.GoBack(b => b["from"] = "modal"));
        Assert.Equal("S", Stack(scene));
        Assert.Equal("modal", second.Returned["from"]);
        // Replace while Third is dismissed is expected to leave First presented over an empty
        // stack.
        OnMain(() => Global.ShowView<FirstPageVM>(NavParams.Replace));
        Assert.Equal("+F", Stack(scene));
    }

    [Fact]
    public void GlobalGoBackToAndTheShowVariantsKeepTheRightPages()
    {
        using var scene = new Scene();
        OnMain(() =>
        {
            Global.ShowViews([new ShowInfo { ViewModelType = typeof(FirstPageVM) }]);
            // The second call pushes both pages, and only Third's bundle action is checked.
            Global.ShowViews([new ShowInfo { ViewModelType = typeof(SecondPageVM) }, new ShowInfo { ViewModelType = typeof(ThirdPageVM), InflateBundleAction = b => b["n"] = 3 }]);
        });
        Assert.Equal("F,S,T", Stack(scene));
        Assert.Equal(3, ((RecordingPageVM)OnMain(() => Global.CurrentPageVM)).Passed["n"]);
        // An empty list is rejected with an exception.
        Assert.Throws<Exception>(() => OnMain(() => Global.ShowViews([])));
        var first = (RecordingPageVM)OnMain(() => scene.Navigation.ViewControllers[0].GetViewModel());
        OnMain(() => Global.GoBackTo<FirstPageVM>(inflateBundle: b => b["to"] = "first", animated: false));
        Assert.Equal("F", Stack(scene));
        Assert.Equal("first", first.Returned["to"]);

        OnMain(() => { Global.ShowView<SecondPageVM>(); Global.GoBackAndShowView<ThirdPageVM>(true); });
        Assert.Equal("F,T", Stack(scene));
        OnMain(() => { Global.ShowView<SecondPageVM>(); Global.GoBackToAndShowView<FirstPageVM, ThirdPageVM>(true); });
        Assert.Equal("F,T", Stack(scene));
        // SecondPageVM is not on "F,T", so First is presented rather than pushed.
        OnMain(() => Global.GoBackToAndShowView<SecondPageVM, FirstPageVM>(false));
        Assert.Equal("F,T+F", Stack(scene));
        OnMain(() => Global.GoBack());
        // Going back to the root and showing Second leaves only First on the stack, with Second
        // presented.
        OnMain(() => Global.GoBackToRootAndShowView<SecondPageVM>(false));
        Assert.Equal("F", Stack(scene).Split('+')[0]);
        Assert.Equal("F+S", Stack(scene));
        // GoBackToRoot also dismisses the presented page, and the bundle reaches First.
        OnMain(() => Global.GoBackToRoot(b => b["root"] = 1));
        Assert.Equal("F", Stack(scene));
        Assert.Equal(1, first.Returned["root"]);
    }

    [Fact]
    public void GlobalDialogsArePopoversWithTheControllersInsetsAndRadius()
    {
        using var scene = new Scene();
        OnMain(() => { Global.ShowView<FirstPageVM>(); Global.ShowDialogView<DialogPageVM>(); });
        OnMain(() =>
        {
            var dialog = scene.Navigation.PresentedViewController;
            Assert.IsType<DialogViewController>(dialog);
            var pop = dialog.PopoverPresentationController;
            Assert.Same(Global, pop.Delegate);
            // DialogViewController sets its insets to (1, 2, 3, 4), so the left margin is 2. The
            // source rect is centered on the navigation view, and the radius of 12 ends up on the
            // superview's layer.
            Assert.Equal(2, (double)pop.PopoverLayoutMargins.Left);
            Assert.Equal(scene.Navigation.View.Bounds.GetMidX(), pop.SourceRect.X);
            Assert.Equal(12, (double)dialog.View.Superview.Layer.CornerRadius);
        });
    }

    [Fact]
    public void GlobalCallsWaitForTheWindowAndTheMainThread()
    {
        _ = App;
        // Called before any scene exists, the request is expected to wait for the window and show
        // Second once the scene is created.
        OnMain(() => Global.ShowView<SecondPageVM>());
        using var scene = new Scene();
        Assert.Equal("S", Stack(scene));
        // Called off the main thread, so Eventually polls until Third is pushed.
        Global.ShowView<ThirdPageVM>();
        Assert.True(Eventually(() => Stack(scene) == "S,T"));
    }

    [Fact]
    public void PageNavigationWorksOnThePagesOwnStack()
    {
        using var scene = new Scene();
        OnMain(() => Global.ShowView<FirstPageVM>());
        var first = (RecordingPageVM)OnMain(() => Global.CurrentPageVM);
        // A page's own manager pushes onto the same navigation stack as the global manager.
        OnMain(() => { first.NavigationManager.ShowView<SecondPageVM>(); first.NavigationManager.ShowView<ThirdPageVM>(); });
        Assert.Equal("F,S,T", Stack(scene));
        var second = (RecordingPageVM)OnMain(() => scene.Navigation.ViewControllers[1].GetViewModel());
        OnMain(() => second.NavigationManager.GoBack(b => b["below"] = 1));
        Assert.Equal(1, first.Returned["below"]);
        Assert.Equal("F,S", Stack(scene));
        OnMain(() => second.NavigationManager.GoBackToAndShowView<ThirdPageVM, FirstPageVM>(false));
        Assert.Equal("F,S+F", Stack(scene));
        OnMain(() => second.NavigationManager.GoBack());
        // Single reuses the existing SecondPageVM, which records the new bundle.
        OnMain(() => second.NavigationManager.ShowView<SecondPageVM>(NavParams.Single, inflateBundle: b => b["single"] = 1));
        Assert.Equal(1, second.Passed["single"]);
        OnMain(() => second.NavigationManager.GoBackTo<FirstPageVM>(inflateBundle: b => b["to"] = 1, animated: false));
        Assert.Equal(1, first.Returned["to"]);
        // Push combined with Clear leaves Third as the only page.
        OnMain(() => second.NavigationManager.ShowView<ThirdPageVM>(NavParams.Push | NavParams.Clear));
        Assert.Equal("T", Stack(scene));
        var third = OnMain(() => Global.CurrentPageVM);
        OnMain(() => third.NavigationManager.ShowView<FirstPageVM>(NavParams.ClearNoAnimation));
        Assert.Equal("+F", Stack(scene));
    }

    [Fact]
    public void APresentedPageClosesAndGivesItsPresenterABundle()
    {
        using var scene = new Scene();
        OnMain(() => Global.ShowView<FirstPageVM>());
        var first = (RecordingPageVM)OnMain(() => Global.CurrentPageVM);
        // The modal is wrapped in its own navigation controller. Its manager reports first's
        // manager as ExternalManager and counts only its own stack.
        var modal = OnMain(() => iOSPageHelper.InstantiatePageViewController<SecondPageVM>().WrapInNavigationController());
        OnMain(() => scene.Navigation.ViewControllers[0].PresentViewController(modal, false, null));
        var modalVM = OnMain(() => modal.UnwrapFromNavigationController().GetViewModel());
        Assert.Same(first.NavigationManager, OnMain(() => modalVM.NavigationManager.ExternalManager));
        OnMain(() => modalVM.NavigationManager.ShowView<ThirdPageVM>());
        Assert.Equal(2, OnMain(() => modalVM.NavigationManager.ViewsCount));
        // Close dismisses the whole modal stack and hands the bundle to the presenting page.
        OnMain(() => modalVM.NavigationManager.Close(b => b["closed"] = true));
        Assert.Equal("F", Stack(scene));
        Assert.Equal(true, first.Returned["closed"]);

        // NoRule from a page presents a bare controller. GoBack from it dismisses the controller
        // and returns the bundle to first.
        OnMain(() => first.NavigationManager.ShowView<ThirdPageVM>(NavParams.NoRule));
        var bare = OnMain(() => Global.CurrentPageVM);
        Assert.Same(first.NavigationManager, OnMain(() => bare.NavigationManager.ExternalManager));
        OnMain(() => bare.NavigationManager.GoBack(b => b["bare"] = true));
        Assert.Equal("F", Stack(scene));
        Assert.Equal(true, first.Returned["bare"]);
    }
}
