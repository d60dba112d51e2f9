/*
 * Attaches a pull-to-refresh control bound to the page's refreshable model when the scroll view
 * needs one. Bind stops quietly if the owning controller has no page model or that model has no
 * RefreshableFrame, and unbind releases the control's binding.
 */
using SolmeTix.Adapters;
using SolmeTix.Frames.Attributes;
using SolmeTix.Helpers;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class UIScrollViewInjectRefreshableController : BindingController<UIScrollView, object>
    {
		private UIRefreshControl _refreshControl;

		protected override bool CanBind => View.NeedsInjectRefreshable();

		protected override void Bind()
		{
			var pageVM = View.GetViewController()?.GetViewModel();
			if (pageVM == null)
				return;

			var refreshableFrame = pageVM.As<RefreshableFrame>();
			if (refreshableFrame == null)
				return;

			_refreshControl = new UIRefreshControl();
			_refreshControl.BindFrame(refreshableFrame);

			View.RefreshControl = _refreshControl;
		}

		protected override void Unbind()
		{
			_refreshControl?.UnbindFrame();
			_refreshControl = null;
			base.Unbind();
		}
	}
}
