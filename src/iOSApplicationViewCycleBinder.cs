/*
 * Hides the application model when the app enters the background and shows it again 300 ms after
 * it returns to the foreground. Both handlers call RecreateToken, and the delayed show runs with
 * the token returned there.
 */
using System.Threading.Tasks;
using SolmeTix.TaskDispatching;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;
using SolmeTix.Helpers;

namespace SolmeTix.Extended.iOS
{
	public class iOSApplicationViewCycleBinder : BindingController<BindableApplication, IApplicationVM>
	{
		private volatile bool _propertyChangedBlocked;

		protected override void Bind()
		{
			SubscribeOnPropertyChanged(Frame, OnPropertyChanged);

			var didEnterBackground = UIApplication.Notifications.ObserveDidEnterBackground(View, OnBackground);
			var willEnterForeground = UIApplication.Notifications.ObserveWillEnterForeground(View, OnForeground);

			// Disposing the observers on unbind stops the background and foreground notifications
			// from reaching this binder.
			RunWhenUnbind(didEnterBackground.Dispose);
			RunWhenUnbind(willEnterForeground.Dispose);
		}

		private void OnBackground(object sender, NSNotificationEventArgs e)
		{
			RecreateToken();

			// The flag marks property changes raised by SetHidden itself so OnPropertyChanged can
			// return early for them.
			_propertyChangedBlocked = true;
			Frame.SetHidden(true);
			_propertyChangedBlocked = false;
		}

		private void OnForeground(object sender, NSNotificationEventArgs e)
		{
			// After the 300 ms delay, the continuation unhides the model on the UI thread.
			Task.Delay(300, RecreateToken()).OnCompletedOnUI(() =>
			{
				_propertyChangedBlocked = true;
				Frame.SetHidden(false);
				_propertyChangedBlocked = false;
			});
		}

		private void OnPropertyChanged(string name)
		{
			if (_propertyChangedBlocked)
				return;
		}
	}
}
