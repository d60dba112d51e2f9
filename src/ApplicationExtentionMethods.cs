/*
 * Lets app startup call Initialize directly on UIApplication, passing launch options and an
 * optional navigation bar type to BindableApplication; any other application class throws.
 */
using System;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	public static class ApplicationExtentionMethods
	{
		public static void Initialize(this UIApplication application, NSDictionary launchOptions, Type defaultNavigationBarType = null)
		{
			if (!(application is BindableApplication bindableApplication))
				throw new Exception("Your UIApplication class should be derived from abstract class BindableApplication");

			bindableApplication.Initialize(launchOptions, defaultNavigationBarType);
		}
	}
}
