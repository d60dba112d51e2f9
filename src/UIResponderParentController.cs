/*
 * Sets a model's WeakParent to the model bound on the nearest suitable ancestor. It tries the
 * explicit parent responder, then the next responder in the chain. For view controllers it then
 * keeps an existing parent, or else checks the presenting or navigation controller and that
 * controller's parent responder; for views it uses the owning view controller. The first bound
 * model found is used.
 */
using UIKit;
using SolmeTix.Helpers;

namespace SolmeTix.Extended.iOS
{
	[RunsBeforeAll]
    public class UIResponderParentController : BindingController<UIResponder, IFrame>
    {
		protected override bool NeedUnbind => false;

		protected override void Bind()
		{
			var parentResponder = View.GetParentResponder();
			if (parentResponder != null)
			{
				if (parentResponder.GetBindedFrame() is IFrame parentFrame)
				{
					Frame.WeakParent = parentFrame;
					return;
				}
			}

			var nextResponder = View.NextResponder;
			if (nextResponder != null)
			{
				if (nextResponder.GetBindedFrame() is IFrame parentFrame)
				{
					Frame.WeakParent = parentFrame;
					return;
				}
			}

			if (View is UIViewController)
			{
                // An existing parent is kept only here, after both responder checks found nothing.
                if (Frame.WeakParent != null)
                    return;

                var viewController = View as UIViewController;
                UIViewController nextController = viewController?.PresentingViewController ?? viewController?.NavigationController;

				if (nextController == null)
					return;

				if (nextController.GetBindedFrame() is IFrame controllerFrame)
				{
					Frame.WeakParent = controllerFrame;
					return;
				}
				
				// When the next controller has no bound model, its parent responder is tried
				// first, then this view's own.
				parentResponder = nextController.GetParentResponder() ?? View.GetParentResponder();
				if (parentResponder == null)
					return;

				Frame.WeakParent = parentResponder.GetBindedFrame() as IFrame;
			}
			else
			{
                UIViewController parentViewController = View.GetViewController();
				if (parentViewController == null)
					return;

				Frame.WeakParent = parentViewController.GetBindedFrame() as IFrame;
			}
		}
    }
}
