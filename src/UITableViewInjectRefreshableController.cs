/*
 * Gives a table view a refresh control bound to its page view model's refreshable frame. No
 * control is created when the view controller, its view model or that frame is missing.
 */
using UIKit;
using SolmeTix.Frames.Attributes;

namespace SolmeTix.Extended.iOS
{
	public class UITableViewInjectRefreshableController: BindingController<UITableView, object>
	{
		private UIRefreshControl _refreshControl;

		protected override bool CanBind => UIViewOverrides.NeedsInjectRefreshable(View);

		protected override void Bind()
		{
			var viewController = View.GetViewController();
			var pageViewModel = viewController?.GetViewModel();
			if (pageViewModel == null)
                return;

			var frame = pageViewModel.As<RefreshableFrame>();
			if (frame == null)
                return;

			_refreshControl = new UIRefreshControl();
			_refreshControl.BindFrame(frame);
			View.RefreshControl = _refreshControl;
		}

		/// <summary>
		/// The field stays null if Bind returned early, hence the null-conditional call.
		/// </summary>
		protected override void Unbind()
		{
			_refreshControl?.UnbindFrame();
			_refreshControl = null;

			base.Unbind();
		}
	}
}
