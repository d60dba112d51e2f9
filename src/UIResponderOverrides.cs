/*
 * Hooks UIResponder's becomeFirstResponder and resignFirstResponder through MethodInjector, so the
 * native implementation still runs inside each call and UIResponderFocusHelper is updated around
 * it. Becoming first records the requesting responder before the native call, then sets the focus
 * only if UIKit accepted. Resigning refreshes the focus only when the resigning responder was the
 * current focus. The two Override methods must run before the hooks can fire, because the
 * overrides read the originals from the injector fields.
 */
using System;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Keeps UIResponderFocusHelper current as responders become and resign first responder.
    /// </summary>
    public static class UIResponderOverrides
    {
        /// <summary>
        /// The native implementation's shape: self and selector in, a BOOL out.
        /// </summary>
        [MonoNativeFunctionWrapper]
        private delegate bool FirstResponderDelegate(NativeHandle self, NativeHandle selector);

        /// <summary>
        /// The block form of the same call: the block comes first, then self, as AddMethod calls
        /// its delegate.
        /// </summary>
        private delegate bool CapturedFirstResponderDelegate(NativeHandle block, NativeHandle self);

        private static MethodInjector _becomeFirstResponderInjector;
        private static MethodInjector _resignFirstResponderInjector;

        [MonoPInvokeCallback(typeof(CapturedFirstResponderDelegate))]
        private static bool BecomeFirstResponderOverride(NativeHandle block, NativeHandle self)
        {
            var responder = self.OfType<UIResponder>();
            // The helper is set before the native call and stays set even if UIKit refuses.
            UIResponderFocusHelper.ResponderWantedToBeFirst = responder;
            var became = ((FirstResponderDelegate)_becomeFirstResponderInjector.Original).Invoke(self, _becomeFirstResponderInjector.SelectorHandle);
            // The focus moves only when UIKit accepted and the handle maps to a managed
            // UIResponder.
            if (became && responder != null) responder.SetAsCurrentFocus();
            return became;
        }

        [MonoPInvokeCallback(typeof(CapturedFirstResponderDelegate))]
        private static bool ResignFirstResponderOverride(NativeHandle block, NativeHandle self)
        {
            // The native resign runs first, and its result is returned unchanged.
            var resigned = ((FirstResponderDelegate)_resignFirstResponderInjector.Original).Invoke(self, _resignFirstResponderInjector.SelectorHandle);
            // The focus is looked up again: another responder may already be first.
            if (resigned && UIResponderFocusHelper.CurrentFocus == self.OfType<UIResponder>()) UIResponderFocusHelper.UpdateCurrentFocus();
            return resigned;
        }

        internal static void OverrideBecomeFirstResponder()
        {
            _becomeFirstResponderInjector = new MethodInjector(
                nameof(UIResponder),
                "becomeFirstResponder",
                typeof(FirstResponderDelegate),
                (CapturedFirstResponderDelegate)BecomeFirstResponderOverride);
        }

        internal static void OverrideResignFirstResponder()
        {
            _resignFirstResponderInjector = new MethodInjector(
                nameof(UIResponder),
                "resignFirstResponder",
                typeof(FirstResponderDelegate),
                (CapturedFirstResponderDelegate)ResignFirstResponderOverride);
        }
    }
}
