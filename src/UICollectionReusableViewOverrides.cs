using System;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// A reused collection cell or supplementary view is unbound from its previous item before it
    /// is bound again; its linker stays, so its bindings are extracted only once.
    /// </summary>
    public static class UICollectionReusableViewOverrides
    {
        [MonoNativeFunctionWrapper]
        private delegate void PrepareForReuseDelegate(NativeHandle self, NativeHandle selector);

        private delegate void CapturedPrepareForReuseDelegate(NativeHandle block, NativeHandle self);

        private static MethodInjector _prepareForReuseInjector;

        [MonoPInvokeCallback(typeof(CapturedPrepareForReuseDelegate))]
        private static void PrepareForReuseOverride(NativeHandle block, NativeHandle self)
        {
            ((PrepareForReuseDelegate)_prepareForReuseInjector.Original).Invoke(self, _prepareForReuseInjector.SelectorHandle);

            var cell = self.OfType<UICollectionReusableView>();
            if (cell != null && cell.IsViewBinded()) cell.Unbind();
        }

        internal static void OverridePrepareForReuse()
        {
            _prepareForReuseInjector = new MethodInjector(
                nameof(UICollectionReusableView),
                "prepareForReuse",
                typeof(PrepareForReuseDelegate),
                (CapturedPrepareForReuseDelegate)PrepareForReuseOverride);
        }
    }
}
