/*
 * Drives a tab bar controller from a list of page models in both directions. Each data source
 * change unbinds the old pages and builds one controller per model. A tab tap writes its index
 * into SelectedItemsIndexes, and a change to SelectedItemsIndexes selects the matching tab.
 */
using System.Linq;
using SolmeTix.Helpers;
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class ListFrameWithTabBarBinder : BindingController<UITabBar, ListFrame<ExtendedPageVM>>
    {
        #region Fields

        private UITabBarController _controller;

        #endregion

        #region Methods

        protected override void Bind()
        {
			// The owning tab bar controller is cached here; every other method uses it.
			_controller = View.GetViewController<UITabBarController>();
			
			SubscribeOnDataSourceChanged(Frame, OnDataSourceChanged);
            OnDataSourceChanged();

			SubscribeOnPropertyChanged(Frame, "SelectedItemsIndexes", OnSelectedItemIndexesChanged);
			OnSelectedItemIndexesChanged();
        }
		
        /// <summary>
        /// The old pages, unwrapped from any navigation controller, are unbound before the new set
        /// replaces them, so stale pages stop listening to their models.
        /// </summary>
        private void OnDataSourceChanged()
        {
			if (_controller.ViewControllers != null)
			{
				foreach (var viewController in _controller.ViewControllers)
				{
					viewController.UnwrapFromNavigationController().Unbind();
				}
			}

			var models = Frame.DataSource;

			var controllers = new UIViewController[models.Count];
			for (var i = 0; i < controllers.Length; i++)
			{
				var model = models[i];

				var viewController = model.InstantiatePageViewController();
				viewController.SetParentResponder(View);

				// The tab title is set from the model when the page is created.
				if (viewController.TabBarItem != null)
					viewController.TabBarItem.Title = model.Title.DisplayText;

				controllers[i] = viewController;
			}

			_controller.ViewControllers = controllers;

			// Removing before adding keeps a single subscription across repeated data source
			// changes.
			_controller.ViewControllerSelected -= OnViewControllerSelected;
			_controller.ViewControllerSelected += OnViewControllerSelected;
        }

		private void OnViewControllerSelected(object sender, UITabBarSelectionEventArgs e)
		{
			// A tab wrapped in a navigation controller carries no model itself, so its first child
			// is tried.
			var selectedModel = e.ViewController.GetViewModel() ?? e.ViewController.ChildViewControllers[0].GetViewModel();
			var index = Frame.DataSource.IndexOf(selectedModel);

			if (index < 0)
				return;

			Frame.SelectedItemsIndexes = new[] { index };
		}

		private void OnSelectedItemIndexesChanged()
		{
			// Only the first selected index is used; an empty selection yields 0, and out-of-range
			// values are ignored.
			var index = Frame.SelectedItemsIndexes.FirstOrDefault();
			if (index < 0 || index >= Frame.DataSource.Count)
				return;

			// The handler is detached while SelectedIndex is set so the programmatic change cannot
			// write back into SelectedItemsIndexes.
			_controller.ViewControllerSelected -= OnViewControllerSelected;
			_controller.SelectedIndex = index;
			_controller.ViewControllerSelected += OnViewControllerSelected;
		}

        protected override void Unbind()
        {
			_controller.ViewControllerSelected -= OnViewControllerSelected;
			
			// Unbinding detaches all tab pages and their children from their parents.
			_controller.RemoveViewControllersAndChildrenFromParentCascaded();
			base.Unbind();
        }

        #endregion

    }
}
