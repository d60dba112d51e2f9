/*
 * Tracks keyboard and focus state for text editing and exposes it as bindable properties. The
 * constructor subscribes to focus changes and two global messages. While a view controller is
 * active, keyboard will-show and will-hide observers are stored on it as associated objects, and
 * they are removed when it becomes inactive. Keyboard notifications set the editing flag.
 * FocusedFrame maps between the current first responder and its bound frame through FrameBinder,
 * and editor action messages are re-raised as ActionRequested.
 */
using System;
using System.Linq;
using UIKit;
using Foundation;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    public class iOSDefaultKeyboardFrame : Frame, IKeyboardFrame
    {
        /// <summary>
        /// Keys under which observer tokens are stored on each controller, so the inactive path can
        /// find and remove them.
        /// </summary>
        private const string WILL_SHOW_ASSOCIATING_KEY = "iOSDefaultKeyboardFrame_WillShow";
        private const string WILL_HIDE_ASSOCIATING_KEY = "iOSDefaultKeyboardFrame_WillHide";

        private ISubscribtionToken _viewControllerActiveChangedSubscriptionToken;
        private ISubscribtionToken _editorActionRequestedSubscriptionToken;
        private bool _editing;

        public iOSDefaultKeyboardFrame()
        {
            UIResponderFocusHelper.CurrentFocusChanged += OnFocusChanged;

            _viewControllerActiveChangedSubscriptionToken =
                GlobalMessageBus.SubscribeOn<ViewControllerActiveChangedGlobalMessage>(OnViewControllerActiveChanged);
            
            _editorActionRequestedSubscriptionToken =
                GlobalMessageBus.SubscribeOn<TextEditorActionRequestedMessage>(OnEditorFrameActionRequested);
        }

        ~iOSDefaultKeyboardFrame()
        {
            // The message-bus subscriptions live until finalization.
            GlobalMessageBus.Unsubscribe(_viewControllerActiveChangedSubscriptionToken);
            GlobalMessageBus.Unsubscribe(_editorActionRequestedSubscriptionToken);
        }

        private void OnEditorFrameActionRequested(TextEditorActionRequestedMessage message)
        {
            this.ActionRequested?.Invoke(message.Frame, message.RequestType);
        }

        private void OnViewControllerActiveChanged(ViewControllerActiveChangedGlobalMessage message)
        {
            // Observers exist only while the controller is active, so an inactive screen's
            // keyboard events are not handled.
            if (message.Active)
            {
                message.ViewController.SetAssociatedObject(WILL_SHOW_ASSOCIATING_KEY, UIKeyboard.Notifications.ObserveWillShow(OnKeyboardNotification));
                message.ViewController.SetAssociatedObject(WILL_HIDE_ASSOCIATING_KEY,UIKeyboard.Notifications.ObserveWillHide(OnKeyboardNotification));
            }
            else
            {
                var willShowToken = message.ViewController.GetAssociatedObject<NSObject>(WILL_SHOW_ASSOCIATING_KEY);
                if (willShowToken != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(willShowToken);
                }
                var willHideToken = message.ViewController.GetAssociatedObject<NSObject>(WILL_HIDE_ASSOCIATING_KEY);

                if (willHideToken != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(willHideToken);
                }
            }
        }

        private void OnFocusChanged(UIResponder responder)
        {
            // Focus moving between responders can change both the focused frame and whether
            // editing is reported.
            FirePropertyChanged(nameof(FocusedFrame));
            FirePropertyChanged(nameof(Editing));
        }

        private void OnKeyboardNotification(object sender, UIKeyboardEventArgs e)
        {
            // Both observers share this handler; only will-show sets the flag, and will-hide
            // clears it.
            _editing = e.Notification.Name == UIKeyboard.WillShowNotification;
            FirePropertyChanged(nameof(Editing));
        }

        public IFrame FocusedFrame
        {
            get { return GetCurrentFocus(); }
            set { SetCurrentFocus(value); }
        }

        private void SetCurrentFocus(IFrame value)
        {
            // A null or unbound frame clears focus, because setting Editing to false resigns the
            // current first responder.
            if (value == null)
            {
                this.Editing = false;
                return;
            }

            var viewsArray = FrameBinder.GetBindedViews(value);
            if (viewsArray.IsNullOrEmpty())
            {
                this.Editing = false;
                return;
            }

            // Only the first bound text view, text field or search bar can take focus; if none is
            // bound, focus stays where it is.
            var viewObj = viewsArray.FirstOrDefault(x =>
                x is UITextView || x is UITextField || x is UISearchBar);
            if (viewObj == null) return;

            var view = viewObj as UIResponder;
            view?.BecomeFirstResponder();

        }

        private IFrame GetCurrentFocus()
        {
            UIResponder responder = UIResponderFocusHelper.CurrentFocus;
            if (responder == null) return null;
            return FrameBinder.GetBindedFrame(responder) as IFrame;
        }

        public bool Editing
        {
            // True while the keyboard is shown or the focused responder is a UIControl. A focused
            // UITextView is not a UIControl, so it counts only through the keyboard flag.
            get => _editing || UIResponderFocusHelper.CurrentFocus is UIControl;
            set
            {
                // Setting true does nothing; only false acts, by resigning the focused responder.
                if (!value)
                {
                    UIResponderFocusHelper.CurrentFocus?.ResignFirstResponder();
                }
            }
        }
        
        /// <summary>
        /// Raised for each TextEditorActionRequestedMessage on the global bus, with the message's
        /// frame and request type.
        /// </summary>
        public event Action<ITextEditorFrame,EditorRequestType> ActionRequested;
    }
}
