/*
 * Copies a page model's title text into the controller's navigation item and tab bar item,
 * refreshing on each DisplayText change.
 */
using Foundation;
using UIKit;
using SolmeTix.Helpers;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    public class ExtendedPageVMWithUIViewControllerTitleBinder : BindingController<UIViewController, ExtendedPageVM>
    {
		/// <summary>
		/// Binding is skipped when there is no title, for tab bar controllers, and when
		/// DisableTitleBinding is set.
		/// </summary>
		protected override bool CanBind => Frame.Title != null && !(View is UITabBarController) && View.GetAssociatedObject<NSValue>("DisableTitleBinding") == null;

        protected override void Bind()
        {
            SubscribeOnPropertyChanged(Frame.Title, "DisplayText", OnTitleChanged);
            OnTitleChanged();
        }

        private void OnTitleChanged()
        {
            View.NavigationItem.Title = Frame.Title.DisplayText;
            if (View.TabBarItem != null)
                View.TabBarItem.Title = Frame.Title.DisplayText;
        }
    }
}
