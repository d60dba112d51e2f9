/*
 * Creates a page bundle and lets the caller fill it. A null filler returns null rather than an
 * empty bundle.
 */
using System;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;
using ObjCRuntime;

namespace SolmeTix.Extended.iOS
{
    public static class BundleHelper
    {
        public static IPageVMBundle CreateBundle(Action<IPageVMBundle> inflateBundle)
        {
            if (inflateBundle == null) return null;

            IPageVMBundle bundle = PageHelper.CreateBundle();

            inflateBundle(bundle);

            return bundle;
        }
    }
}
