using System;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Lets the visible page's view model veto the navigation bar's back button, as the back-swipe
    /// delegate does for the interactive pop.
    /// </summary>
    public static class UINavigationBarDelegateOverrides
    {
        [MonoNativeFunctionWrapper]
        private delegate bool ShouldPopItemDelegate(NativeHandle self, NativeHandle selector, NativeHandle navigationBar, NativeHandle item);

        private delegate bool CapturedShouldPopItemDelegate(NativeHandle block, NativeHandle self, NativeHandle navigationBar, NativeHandle item);

        private static MethodInjector _shouldPopItemInjector;

        [MonoPInvokeCallback(typeof(CapturedShouldPopItemDelegate))]
        private static bool ShouldPopItemOverride(NativeHandle block, NativeHandle self, NativeHandle navigationBar, NativeHandle item)
        {
            var visibleVC = self.OfType<UINavigationController>()?.VisibleViewController;
            // HandleBackPressed returning true means the view model consumed the back action, so
            // the item is not popped.
            if (visibleVC != null && visibleVC.GetViewModel()?.HandleBackPressed() == true) return false;

            return ((ShouldPopItemDelegate)_shouldPopItemInjector.Original).Invoke(self, _shouldPopItemInjector.SelectorHandle, navigationBar, item);
        }

        internal static void OverrideShouldPopItem()
        {
            _shouldPopItemInjector = new MethodInjector(
                nameof(UINavigationController),
                "navigationBar:shouldPopItem:",
                typeof(ShouldPopItemDelegate),
                (CapturedShouldPopItemDelegate)ShouldPopItemOverride);
        }
    }
}
