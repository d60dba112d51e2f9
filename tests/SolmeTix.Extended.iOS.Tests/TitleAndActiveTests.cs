/*
 * Tests of pages in the connected scene's navigation stack. Navigation and tab bar titles follow
 * the view model's title unless the DisableTitleBinding associated object is set. A page's Active
 * flag and the ViewControllerActiveChanged global message follow both whether the page is on top
 * and whether the scene is active. The top page's view model can veto back navigation by swipe or
 * back button.
 */
using Foundation;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class TitleAndActiveTests
{
    [Fact]
    public void TitlesFollowTheViewModelsTitle()
    {
        using var scene = new Scene();
        var (page, tabs, disabled) = OnMain(() =>
        {
            var d = iOSPageHelper.InstantiatePageViewController<SecondPageVM>();
            // This is set before the controller enters a stack and loads its view, so binding
            // skips the title.
            d.SetAssociatedObject(AssociatingKeys.DisableTitleBinding, NSNumber.FromBoolean(true));
            return (iOSPageHelper.InstantiatePageViewController<FirstPageVM>(), iOSPageHelper.InstantiatePageViewController<TabsPageVM>(), d);
        });
        // The page is last, so it is the visible top controller.
        OnMain(() => scene.Navigation.SetViewControllers([tabs, disabled, page], false));
        OnMain(() =>
        {
            Assert.Equal("First", page.NavigationItem.Title);
            page.GetViewModel().Title.DisplayText = "Renamed";
            Assert.Equal("Renamed", page.NavigationItem.Title);
            Assert.Equal("Renamed", page.TabBarItem.Title);
            // Reading View loads the view, so the two other controllers bind even though they are
            // not on top.
            _ = tabs.View;
            _ = disabled.View;
            Assert.True(tabs.IsViewBinded());
            // The tabs page is bound but still gets no navigation title.
            Assert.Null(tabs.NavigationItem.Title);
            Assert.Null(disabled.NavigationItem.Title);
        });
    }

    [Fact]
    public void APageIsActiveOnlyWhileShownInTheActiveScene()
    {
        using var scene = new Scene();
        var messages = new List<string>();
        // The subscription is global, so the finally block removes it to stop it collecting
        // messages from later tests.
        var token = GlobalMessageBus.SubscribeOn<ViewControllerActiveChangedGlobalMessage>(m => messages.Add(m.ViewController.GetType().Name + " " + m.Active));
        try
        {
            var (first, second) = OnMain(() => (iOSPageHelper.InstantiatePageViewController<FirstPageVM>(), iOSPageHelper.InstantiatePageViewController<SecondPageVM>()));
            OnMain(() => scene.Navigation.PushViewController(first, false));
            var firstVM = OnMain(() => first.GetViewModel());
            // Pushing onto an active scene's navigation makes the page active at once.
            Assert.True(firstVM.Active);
            OnMain(() => Host.ResignActive(scene.Delegate, scene.WindowScene));
            Assert.False(firstVM.Active);
            OnMain(() => Host.Activate(scene.Delegate, scene.WindowScene));
            Assert.True(firstVM.Active);
            OnMain(() => scene.Navigation.PushViewController(second, false));
            Assert.False(firstVM.Active);
            Assert.True(OnMain(() => second.GetViewModel().Active));
            // On the second push the outgoing page reports false before the incoming page reports
            // true, so two pages are never active together.
            Assert.Equal(["FirstViewController False", "FirstViewController True", "FirstViewController False", "FirstViewController True",
                "SecondViewController False", "FirstViewController False", "SecondViewController True"], messages);
        }
        finally { GlobalMessageBus.Unsubscribe(token); }
    }

    [Fact]
    public void TheVisiblePageCanRefuseTheBackSwipeAndTheBackButton()
    {
        using var scene = new Scene();
        var (first, second) = OnMain(() => (iOSPageHelper.InstantiatePageViewController<FirstPageVM>(), iOSPageHelper.InstantiatePageViewController<SecondPageVM>()));
        OnMain(() => scene.Navigation.SetViewControllers([first, second], false));
        var vm = (RecordingPageVM)OnMain(() => second.GetViewModel());
        // VetoBack on the top page's view model blocks both gestures; SwipeBack and TapBackButton
        // return whether a pop happened.
        vm.VetoBack = true;
        Assert.False(OnMain(() => Host.SwipeBack(scene.Navigation)));
        Assert.False(OnMain(() => Host.TapBackButton(scene.Navigation)));
        Assert.Equal(2, OnMain(() => scene.Navigation.ViewControllers.Length));
        vm.VetoBack = false;
        Assert.True(OnMain(() => Host.TapBackButton(scene.Navigation)));
        Assert.Same(first, OnMain(() => scene.Navigation.TopViewController));
        OnMain(() => scene.Navigation.PushViewController(second, false));
        Assert.True(OnMain(() => Host.SwipeBack(scene.Navigation)));
        // With only the first page left there is nothing to pop, so the swipe returns false.
        Assert.False(OnMain(() => Host.SwipeBack(scene.Navigation)));
        Assert.Same(first, OnMain(() => scene.Navigation.TopViewController));
        // The first page's view model records no back call, since it was never the page being
        // left.
        Assert.DoesNotContain("back", OnMain(() => (RecordingPageVM)first.GetViewModel()).Calls);
    }
}
