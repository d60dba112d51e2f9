/*
 * Root navigation controller that moves its first subview into a scroll view so the content can
 * make room for the on-screen keyboard. ViewDidLoad sets up that scroll host, subscribes to
 * keyboard and focus events, and asks the subclass for its first screen once the application
 * window is ready. ViewDidLayoutSubviews keeps the scroll view and layout view sized to the
 * controller's bounds. Keyboard events either inset the scroll view or, for controllers tagged
 * ShouldAnimateFrameOnKeyboard, shrink that controller's view by the keyboard height and restore
 * it later, and focus changes scroll the focused view into sight while the keyboard is up.
 */
using System;
using Foundation;
using UIKit;
using SolmeTix.Helpers;
using CoreGraphics;
using SolmeTix.Helpers.iOS;

namespace SolmeTix.Extended.iOS
{
	public abstract class BaseRootController : UINavigationController
	{
		#region Fields

		/// <summary>
		/// Frame of the focused controller's view before it was shrunk for the keyboard. It is set
		/// on the first show and cleared on hide, so repeated show events shrink from the original
		/// height instead of compounding.
		/// </summary>
		private CGRect? _viewInitialFrame;
		private UIView _layoutView;
		private UIScrollView _rootScroll;

		/// <summary>
		/// Unsubscribes from keyboard and focus notifications when the scene goes away, so a
		/// disconnected root stops reacting to them.
		/// </summary>
		internal void DisconnectScene()
		{
			KeyboardHelper.KeyboardNotificationReceived -= OnKeyboardChanged;
			UIResponderFocusHelper.CurrentFocusChanged -= OnFocusChanged;
		}

		#endregion

		#region LifeCycle

		public UIScrollView RootScroll => _rootScroll;
		/// <summary>
		/// Keyboard end frame and shown state recorded by OnKeyboardChanged; OnFocusChanged reads
		/// _keyboardShown to choose between resetting the offset and scrolling to the focused view.
		/// </summary>
		private CGRect _keyboardFrame;
		private bool _keyboardShown;

		public BaseRootController()
		{
		}

		public BaseRootController(NSCoder coder) : base(coder)
		{
		}

		protected internal BaseRootController(ObjCRuntime.NativeHandle handle) : base(handle)
		{
		}

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            KeyboardHelper.KeyboardNotificationReceived += OnKeyboardChanged;

            // The first subview is taken as the page content; it is detached here and re-added
            // inside the scroll view below.
            _layoutView = View.Subviews[0];
            _layoutView.RemoveFromSuperview();

            var section = View.FindChildViewOfType<UIScrollView>(true);
			// A scroll view tagged "RootScroll" is reused to host the layout view; otherwise a new
			// scroll view is made for it.
			if (section?.GetAssociatedObject<NSObject>("RootScroll") == null)
			{
				_rootScroll = new UIScrollView(_layoutView.Frame);
				_rootScroll.ClipsToBounds = true;
				_rootScroll.Bounces = false;
				// CancelsTouchesInView is false so taps still reach controls inside the content
				// while also ending editing.
				_rootScroll.AddGestureRecognizer(new UITapGestureRecognizer(OnViewTapped) { CancelsTouchesInView = false });
				_rootScroll.ContentSize = _layoutView.Frame.Size;
				_rootScroll.Add(_layoutView);
				View.InsertSubview(_rootScroll, 0);
			}
			else
			{
				_rootScroll = section;
				_rootScroll.Add(_layoutView);
			}

			UIResponderFocusHelper.CurrentFocusChanged += OnFocusChanged;

			var app = UIApplication.SharedApplication as BindableApplication;
			// The initial view is requested only when the scene was not connected with a
			// notification response.
			app?.WhenWindowReady(() =>
			{
				if (app.SceneConnectionOptions?.NotificationResponse == null)
					InitialViewRequested();
			});
        }

		public override void ViewDidLayoutSubviews()
		{
			base.ViewDidLayoutSubviews();
            if (_rootScroll == null || _layoutView == null)
                return;

            // Frames are assigned only when they differ, so a layout pass does not reset an
            // unchanged frame.
            if (!_rootScroll.Frame.Equals(View.Bounds))
            {
                _rootScroll.Frame = View.Bounds;
            }

            // Content is pinned to the scroll view's origin and sized to its bounds, so the
            // content size equals the visible size and scrolling comes only from the keyboard
            // content inset.
            var targetFrame = new CGRect(CGPoint.Empty, _rootScroll.Bounds.Size);

            if (!_layoutView.Frame.Equals(targetFrame))
            {
                _layoutView.Frame = targetFrame;
            }

            _rootScroll.ContentSize = targetFrame.Size;
        }

		/// <summary>
		/// The helper events are static, so without removing the handlers here they would keep this
		/// controller reachable and keep calling it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				KeyboardHelper.KeyboardNotificationReceived -= OnKeyboardChanged;
				UIResponderFocusHelper.CurrentFocusChanged -= OnFocusChanged;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region EventHandlers

		private void OnViewTapped()
		{
			View.EndEditing(true);
		}

		protected virtual void OnKeyboardChanged(UIKeyboardEventArgs args, bool willShow)
        {
            UIResponderFocusHelper.UpdateCurrentFocus();
            var currentFocus = UIResponderFocusHelper.CurrentFocus;
            // The keyboard is handled for the controller owning the current first responder; with
            // no such controller nothing changes.
            var viewController = currentFocus.FindOwningViewController();

            if (viewController == null)
                return;

            // Controllers tagged KeyboardHandlingDisabled ignore show events, but hide events
            // still run so an earlier adjustment is undone.
            if (willShow && viewController.GetAssociatedObject<NSObject>("KeyboardHandlingDisabled") != null)
                return;

            _keyboardFrame = args.FrameEnd;
            _keyboardShown = willShow;

            if (viewController.GetAssociatedObject<NSObject>("ShouldAnimateFrameOnKeyboard") == null)
            {
                if (willShow)
                {
                    // A bottom inset equal to the keyboard height adds scrollable space; a 300-pt
                    // keyboard lets the content scroll 300 pt further up.
                    _rootScroll.ContentInset = new UIEdgeInsets(0, 0, args.FrameEnd.Height, 0);
                }
                else
                {
                    _rootScroll.ContentInset = new UIEdgeInsets();
                    _rootScroll.SetContentOffset(new CGPoint(), true);
                }
            }
            else if (willShow)
            {
                if (_viewInitialFrame == null)
                    _viewInitialFrame = viewController.View.Frame;

                var frame = _viewInitialFrame.Value;

                // With an initial height of 800 and a 300-pt keyboard, the view animates to height
                // 500 over the keyboard's animation duration.
                UIView.Animate(args.AnimationDuration, () => viewController.View.Frame = new CGRect(
                    frame.X,
                    frame.Y,
                    frame.Width,
                    frame.Height - _keyboardFrame.Height));
            }
            else if (_viewInitialFrame != null)
            {
                // Clearing the saved frame before animating back lets the next show capture a
                // fresh frame.
                var frame = _viewInitialFrame.Value;
                _viewInitialFrame = null;
                UIView.Animate(args.AnimationDuration, () =>
                    viewController.View.Frame = frame);
            }
        }

		private void OnFocusChanged(UIResponder responder)
		{
			var viewController = responder.FindOwningViewController();

			// Scrolling is turned off while the focused responder belongs to a controller tagged
			// KeyboardHandlingDisabled.
			_rootScroll.ScrollEnabled = viewController == null || viewController.GetAssociatedObject<NSObject>("KeyboardHandlingDisabled") == null;

			if (!_keyboardShown)
			{
				_rootScroll.SetContentOffset(new CGPoint(), true);
				return;
			}

			// Only views can be scrolled to; other responders leave the offset as it is.
			if (!(responder is UIView view))
				return;

			_rootScroll.ScrollRectToVisible(view.Frame, true);
		}


		/// <summary>
		/// Called once the window is ready, unless the scene was opened from a notification
		/// response; subclasses show their first screen here.
		/// </summary>
		protected abstract void InitialViewRequested();

		#endregion

	}
}
