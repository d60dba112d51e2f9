/*
 * Drives alerts raised through a page's or the application's ISimpleInteractions and checks them
 * against the alert controller the scene's navigation presents. Buttons are tapped through the
 * host, and each notification's result is then awaited with a five second limit. The tests cover
 * the buttons and results of each alert kind, one-at-a-time queuing that waits for an active
 * scene, and cancellation when a page is replaced or the scene disconnects. They also cover
 * NotificationShell deciding its result only once. Every UIKit access goes through OnMain.
 */
using SolmeTix.Extended.Core;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class AlertTests
{
    /// <summary>
    /// The scene is created before the first page is shown, so the page's view model is bound to a
    /// live scene when its interactions are taken.
    /// </summary>
    static (Scene, ISimpleInteractions) ShowPage()
    {
        var scene = new Scene();
        OnMain(() => Extended.Core.AppContext.NavigationManager.ShowView<FirstPageVM>());
        return (scene, OnMain(() => Extended.Core.AppContext.NavigationManager.CurrentPageVM.As<ISimpleInteractions>()));
    }

    /// <summary>
    /// This gives null when nothing is presented or when what is presented is not an alert.
    /// </summary>
    static UIAlertController Shown(Scene scene) => OnMain(() => scene.Navigation.PresentedViewController as UIAlertController);
    static void Tap(Scene scene, string title) => OnMain(() => Host.TapAlertAction(Shown(scene), title));
    /// <summary>
    /// Asserting the five second wait makes a test fail rather than hang when no result comes, and
    /// Result then reads a finished task.
    /// </summary>
    static T Result<T>(INotification<T> notification)
    {
        Assert.True(notification.WaitForResult().Wait(5000));
        return notification.WaitForResult().Result;
    }

    [Fact]
    public void AskUserShowsAnAlertAndGivesTheTappedAnswer()
    {
        var logged = new List<string>();
        // The log handler is removed only after the scene is disposed, so the analytics line
        // checked below may be written as late as the alert's close.
        Log.Written += logged.Add;
        var (scene, interactions) = ShowPage();
        using (scene)
        {
            var question = interactions.AskUser("Delete it?", "Delete");
            var alert = Shown(scene);
            Assert.Equal("Delete it?", alert.Message);
            // AskUser with a message and a title gives a Cancel button and an OK button.
            Assert.Equal(["Cancel", "OK"], alert.Actions.Select(a => a.Title));
            Tap(scene, "OK");
            Assert.Equal(NotificationResult.Confirmed, Result(question));
            Assert.Null(Shown(scene));
        }
        Log.Written -= logged.Add;
        Assert.Contains(logged, m => m.Contains("ANALYTICS dialog \"Delete\" \"Delete it?\" on FirstPageVM: Confirmed"));
    }

    [Fact]
    public void EachKindOfAlertGivesItsResults()
    {
        var (scene, interactions) = ShowPage();
        using (scene)
        {
            // The cancel button gives Rejected, while closing the alert without a tap gives
            // Canceled.
            var rejected = interactions.AskUser("a", cancelButtonTitle: "No", acceptButtonTitle: "Yes");
            Tap(scene, "No");
            Assert.Equal(NotificationResult.Rejected, Result(rejected));
            var closed = interactions.AskUser("b");
            closed.Close();
            Assert.Equal(NotificationResult.Canceled, Result(closed));
            var error = interactions.ShowError("c");
            Assert.Equal(["OK"], Shown(scene).Actions.Select(a => a.Title));
            Tap(scene, "OK");
            Assert.True(Result(error));
            // Only completion is checked for the fast notification, not its value.
            var fast = interactions.ShowFastNotification("e");
            Tap(scene, "OK");
            Assert.True(fast.WaitForResult().Wait(5000));
            Assert.Null(Shown(scene));
        }
    }

    [Fact]
    public void AlertsShowOneAtATimeAndOnlyInTheActiveScene()
    {
        var (scene, interactions) = ShowPage();
        using (scene)
        {
            // The scene resigns active first, so all three errors queue and none shows until it is
            // activated again.
            OnMain(() => Host.ResignActive(scene.Delegate, scene.WindowScene));
            var first = interactions.ShowError("first");
            var dropped = interactions.ShowError("dropped");
            var second = interactions.ShowError("second");
            Assert.Null(Shown(scene));
            // The closed error is dropped from the queue without being shown, so after activation
            // "first" is followed directly by "second", and its result is null.
            dropped.Close();
            OnMain(() => Host.Activate(scene.Delegate, scene.WindowScene));
            Assert.Equal("first", Shown(scene).Message);
            Tap(scene, "OK");
            Assert.Equal("second", Shown(scene).Message);
            Tap(scene, "OK");
            Assert.True(Result(first));
            Assert.Null(Result(dropped));
            Assert.True(Result(second));
            Assert.Null(Shown(scene));
        }
    }

    [Fact]
    public void AnUnboundPageAndADisconnectCloseTheirAlerts()
    {
        var (scene, interactions) = ShowPage();
        using (scene)
        {
            // This alert belongs to the application, not the page, so replacing the page below
            // must not cancel it.
            var application = OnMain(() => App.Model.As<ISimpleInteractions>());
            var shown = interactions.AskUser("shown");
            var queued = interactions.AskUser("queued");
            var appAlert = application.ShowError("from the application");
            // Replacing the page unbinds its view model, which cancels both its shown and queued
            // alerts and lets the application's alert show next.
            OnMain(() => Extended.Core.AppContext.NavigationManager.ShowView<SecondPageVM>(NavParams.AddToBackStack | NavParams.Replace));
            Assert.Equal(NotificationResult.Canceled, Result(shown));
            Assert.Equal(NotificationResult.Canceled, Result(queued));
            Assert.Equal("from the application", Shown(scene).Message);
            // An alert asked for by a page that is already unbound is canceled at once.
            var late = interactions.AskUser("after clean-up");
            Assert.Equal(NotificationResult.Canceled, Result(late));
            // A disconnect gives a null result to the application alert that is still showing.
            scene.Dispose();
            Assert.Null(Result(appAlert));
        }
    }

    [Fact]
    public void ANotificationsResultIsDecidedOnce()
    {
        var closes = 0;
        // The second argument maps a tapped button index to the result, so Complete(1) gives true,
        // and the Close after it neither changes the result nor calls CloseDelegate.
        var tapped = new NotificationShell<bool?>(null, index => index == 1) { CloseDelegate = () => closes++ };
        tapped.Complete(1);
        tapped.Close();
        Assert.True(tapped.WaitForResult().Result);
        Assert.Equal(0, closes);

        // Closing twice runs CloseDelegate once, a Complete after the close is ignored, the
        // configured callback gets the null result once, and Configure after the decision returns
        // false.
        var closed = new NotificationShell<bool?>(null, index => true) { CloseDelegate = () => closes++ };
        var completed = new List<bool?>();
        closed.Configure(completed.Add);
        closed.Close();
        closed.Close();
        closed.Complete(0);
        Assert.Null(closed.WaitForResult().Result);
        Assert.Equal(1, closes);
        Assert.Equal([null], completed);
        Assert.False(closed.Configure(completed.Add));
    }
}
