/*
 * Checks the keyboard model from App.InitializeKeyboard against a KeyboardViewController pushed
 * onto a TestRoot inside a Scene. First-responder changes move FocusedFrame and Editing, and
 * setting either one moves or resigns the responder. Keyboard observers work only while the scene
 * is active. The root scroll view takes the stub keyboard's height as its bottom inset, and a tap
 * ends editing. Associated objects on the page switch between shrinking the page and ignoring the
 * keyboard, and a notification launch skips the initial page request.
 */
using Foundation;
using UIKit;
using UserNotifications;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class KeyboardTests
{
    /// <summary>
    /// The prepare step runs before the push, so associated objects set on the page are in place
    /// before the page appears.
    /// </summary>
    static (Scene, TestRoot, KeyboardViewController, KeyboardPageVM) ShowPage(Action<UIViewController> prepare = null)
    {
        var root = OnMain(() => new TestRoot());
        var scene = new Scene(() => root);
        var page = OnMain(() => (KeyboardViewController)iOSPageHelper.InstantiatePageViewController<KeyboardPageVM>());
        OnMain(() => { prepare?.Invoke(page); root.PushViewController(page, false); });
        return (scene, root, page, (KeyboardPageVM)OnMain(() => page.GetViewModel()));
    }

    [Fact]
    public void TheKeyboardFrameFollowsAndMovesTheFocus()
    {
        var keyboard = App.InitializeKeyboard();
        var changes = new List<string>();
        ((System.ComponentModel.INotifyPropertyChanged)keyboard).PropertyChanged += (_, e) => changes.Add(e.PropertyName);
        var (scene, _, page, vm) = ShowPage();
        using (scene)
            OnMain(() =>
            {
                page.NameField.BecomeFirstResponder();
                Assert.Same(vm.Name, keyboard.FocusedFrame);
                Assert.True(keyboard.Editing);
                Assert.Same(page.NameField, UIResponderFocusHelper.CurrentFocus);
                Assert.Contains("FocusedFrame", changes);

                // Setting FocusedFrame moves the first responder to the input bound to that frame.
                keyboard.FocusedFrame = vm.Note;
                Assert.True(page.NoteView.IsFirstResponder);
                Assert.True(keyboard.Editing);
                // vm.Plain leaves the first responder where it is, while a new TextFrame bound to
                // no input resigns it and FocusedFrame reads null afterwards.
                keyboard.FocusedFrame = vm.Plain;
                Assert.True(page.NoteView.IsFirstResponder);
                keyboard.FocusedFrame = new TextFrame();
                Assert.False(page.NoteView.IsFirstResponder);
                Assert.Null(keyboard.FocusedFrame);

                keyboard.FocusedFrame = vm.Name;
                // Setting Editing to false resigns the focused input, and so does setting
                // FocusedFrame to null below.
                keyboard.Editing = false;
                Assert.False(page.NameField.IsFirstResponder);
                Assert.False(keyboard.Editing);
                keyboard.FocusedFrame = vm.Note;
                keyboard.FocusedFrame = null;
                Assert.False(page.NoteView.IsFirstResponder);
            });
    }

    [Fact]
    public void KeyboardObserversFollowTheActivePageAndReturnKeysReachTheKeyboardFrame()
    {
        var keyboard = App.InitializeKeyboard();
        var requests = new List<string>();
        keyboard.ActionRequested += (frame, type) => requests.Add(type + " " + (frame == null ? "" : "frame"));
        var (scene, _, page, vm) = ShowPage();
        using (scene)
        {
            // While the scene is inactive, focusing an input does not reach the keyboard model;
            // after the input resigns and the scene is activated, focusing it again sets Editing.
            OnMain(() => Host.ResignActive(scene.Delegate, scene.WindowScene));
            OnMain(() => page.NoteView.BecomeFirstResponder());
            Assert.False(OnMain(() => keyboard.Editing));
            OnMain(() => { page.NoteView.ResignFirstResponder(); Host.Activate(scene.Delegate, scene.WindowScene); page.NoteView.BecomeFirstResponder(); });
            Assert.True(OnMain(() => keyboard.Editing));
            // A Next request on the focused frame raises ActionRequested with that frame, recorded
            // as "Next frame".
            OnMain(() => vm.Note.RequestAction(SolmeTix.EditorRequestType.Next));
            Assert.Equal(["Next frame"], requests);
            // The stub's first responder is static and shared by all views, so resigning here
            // keeps it from carrying into other tests.
            OnMain(() => page.NoteView.ResignFirstResponder());
        }
    }

    [Fact]
    public void TheRootScrollTakesTheKeyboardInsetAndATapEndsEditing()
    {
        var (scene, root, page, _) = ShowPage();
        using (scene)
            OnMain(() =>
            {
                Assert.Same(root.View.Subviews[0], root.RootScroll);
                page.NameField.BecomeFirstResponder();
                // The stub posts a keyboard frame UIKeyboard.Height tall at the bottom of the
                // window, so that height becomes the inset.
                Assert.Equal(UIKeyboard.Height, root.RootScroll.ContentInset.Bottom);
                page.NoteView.BecomeFirstResponder();
                // The stub's ScrollRectToVisible sets ContentOffset.Y to the rect's top, so this
                // value is the top of the rect scrolled to for the note view.
                Assert.Equal(640, (double)root.RootScroll.ContentOffset.Y);
                // The root scroll's first gesture recognizer ends editing, which hides the
                // keyboard and resets the inset to zero.
                Host.Tap(root.RootScroll.GestureRecognizers[0]);
                Assert.False(page.NameField.IsFirstResponder);
                Assert.Equal(0, (double)root.RootScroll.ContentInset.Bottom);
                // Layout sizes the root scroll to the root view's bounds, and the initial page
                // must have been requested only once by the whole test.
                root.ViewDidLayoutSubviews();
                Assert.Equal(root.View.Bounds, root.RootScroll.Frame);
                Assert.Equal(1, root.InitialViewRequests);
            });
    }

    [Fact]
    public void ATaggedRootScrollIsReusedToHostTheLayout()
    {
        var root = OnMain(() => new TaggedScrollRoot());
        using var scene = new Scene(() => root);
        OnMain(() =>
        {
            // A root that already holds a tagged scroll view gets that view as RootScroll, with
            // the layout placed inside it.
            Assert.Same(root.Tagged, root.RootScroll);
            Assert.Same(root.Tagged, root.Layout.Superview);
        });
    }

    [Fact]
    public void APageCanShrinkOnTheKeyboardOrIgnoreIt()
    {
        // With ShouldAnimateFrameOnKeyboard, the page shrinks by the keyboard height and the root
        // scroll keeps no inset. Moving focus between inputs posts no hide in the stub, so the
        // height is reduced only once.
        var (scene, root, page, _) = ShowPage(p => p.SetAssociatedObject(AssociatingKeys.ShouldAnimateFrameOnKeyboard, NSNumber.FromBoolean(true)));
        using (scene)
            OnMain(() =>
            {
                var height = page.View.Frame.Height;
                page.NameField.BecomeFirstResponder();
                page.NoteView.BecomeFirstResponder();
                Assert.Equal(height - UIKeyboard.Height, page.View.Frame.Height);
                Assert.Equal(0, (double)root.RootScroll.ContentInset.Bottom);
                page.NoteView.ResignFirstResponder();
                Assert.Equal(height, page.View.Frame.Height);
            });
        (scene, root, page, _) = ShowPage(p => p.SetAssociatedObject(AssociatingKeys.KeyboardHandlingDisabled, NSNumber.FromBoolean(true)));
        // With KeyboardHandlingDisabled, focusing an input leaves the inset at zero and turns
        // scrolling off on the root scroll.
        using (scene)
            OnMain(() =>
            {
                page.NameField.BecomeFirstResponder();
                Assert.Equal(0, (double)root.RootScroll.ContentInset.Bottom);
                Assert.False(root.RootScroll.ScrollEnabled);
                page.NameField.ResignFirstResponder();
            });
    }

    [Fact]
    public void TheFirstPageIsNotRequestedWhenANotificationOpenedTheScene()
    {
        var root = OnMain(() => new TestRoot());
        // A scene opened from a notification response makes no initial page request.
        using var scene = new Scene(() => root, new UISceneConnectionOptions { NotificationResponse = new UNNotificationResponse() });
        Assert.Equal(0, root.InitialViewRequests);
    }
}
