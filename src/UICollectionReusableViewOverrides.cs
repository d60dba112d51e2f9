using System;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// A reused collection cell or supplementary view is unbound from its previous item before it
    /// is bound again; its linker stays, so its bindings are extracted only once.
    /// </summary>
    public static class UICollectionReusableViewOverrides
    {
        private static PrepareForReuseOverride _prepareForReuseOverride;

        internal static void OverridePrepareForReuse()
        {
            _prepareForReuseOverride = new PrepareForReuseOverride(nameof(UICollectionReusableView));
        }
    }
}
