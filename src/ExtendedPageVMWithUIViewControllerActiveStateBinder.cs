/*
 * Keeps a page model's Active flag true only while its view controller is visible, the scene is
 * active and the controller sits in the scene's window. Visibility starts from the current state
 * and is then tracked through global appear and will-disappear hooks filtered to this controller.
 * Scene lifecycle changes re-evaluate the flag, and each subscription is removed on unbind.
 */
using System;
using SolmeTix.TaskDispatching;
using UIKit;
using SolmeTix.Helpers;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
	public class ExtendedPageVMWithUIViewControllerActiveStateBinder : BindingController<UIViewController, ExtendedPageVM>
	{
		#region Fields

		private bool _visible;

		#endregion

		#region Methods

		protected override void Bind()
		{
			var app = UIApplication.SharedApplication as BindableApplication;
            var context = app?.SceneContext;
			_visible = View.IsViewLoaded && View.View.Window != null && app?.CurrentPageVM == Frame;

			Action<UIViewController> appeared = controller =>
			{
				if (controller == View)
				{
					_visible = true;
					Update();
				}
			};
            Action<UIViewController> disappearing = controller =>
            {
                if (controller == View)
                {
					_visible = false;
					// Active drops at will-disappear, before the transition finishes, without
					// waiting for Update.
					Frame.Active = false;
                }
            };
			UIViewControllerOverrides.OnViewDidAppear += appeared;
			UIViewControllerOverrides.OnViewWillDisappear += disappearing;

			RunWhenUnbind(() => UIViewControllerOverrides.OnViewDidAppear -= appeared);
			RunWhenUnbind(() =>	UIViewControllerOverrides.OnViewWillDisappear -= disappearing);

			if (context != null)
			{
				context.LifecycleChanged += Update;
				RunWhenUnbind(() => context.LifecycleChanged -= Update);
			}

			Update();
		}

		private void Update()
		{
            var context = (UIApplication.SharedApplication as BindableApplication)?.SceneContext;
			// A null scene context makes the comparison false, so the page stays inactive.
			Frame.Active = _visible && context?.IsActive == true && View.GetWindow() == context.Window;
		}

		#endregion
	}
}
