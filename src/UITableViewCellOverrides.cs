using System;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// A reused table cell is unbound from its previous item before it is bound again; its linker
    /// stays, so its bindings are extracted only once.
    /// </summary>
    public static class UITableViewCellOverrides
    {
        private static PrepareForReuseOverride _prepareForReuseOverride;

        internal static void OverridePrepareForReuse()
        {
            _prepareForReuseOverride = new PrepareForReuseOverride(nameof(UITableViewCell));
        }
    }

    /// <summary>
    /// Replaces prepareForReuse of one class of reusable views: after the original runs, the view
    /// is unbound if it is still bound.
    /// </summary>
    internal sealed class PrepareForReuseOverride
    {
        [MonoNativeFunctionWrapper]
        private delegate void PrepareForReuseDelegate(NativeHandle self, NativeHandle selector);

        private delegate void CapturedPrepareForReuseDelegate(NativeHandle block, NativeHandle self);

        // Held here so the block's delegate lives as long as the override.
        private readonly CapturedPrepareForReuseDelegate _captured;
        private readonly MethodInjector _injector;

        internal PrepareForReuseOverride(string className)
        {
            _captured = PrepareForReuse;
            _injector = new MethodInjector(className, "prepareForReuse", typeof(PrepareForReuseDelegate), _captured);
        }

        private void PrepareForReuse(NativeHandle block, NativeHandle self)
        {
            ((PrepareForReuseDelegate)_injector.Original).Invoke(self, _injector.SelectorHandle);

            var view = self.OfType<UIView>();
            if (view != null && view.IsViewBinded()) view.Unbind();
        }
    }
}
