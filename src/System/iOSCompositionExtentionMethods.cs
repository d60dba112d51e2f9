/*
 * Composition helpers that register a factory creating UIViewControllerExtendController<T, B> with
 * the given isLazy flag. They are declared in the System namespace, so they are in scope in any
 * file that imports System.
 */
using UIKit;
using SolmeTix.Helpers;
using SolmeTix.Helpers.iOS;

namespace System
{
	public static class iOSCompositionExtentionMethods
	{
        public static void RegisterExtention<T, B>(this SolmeTix.ICompositionBatch batch, bool isLazy = false)
            where T : class
            where B : T, SolmeTix.Extended.iOS.IiOSExtention, new()
        {
            batch.RegisterController(() => new SolmeTix.Extended.iOS.UIViewControllerExtendController<T, B>(isLazy));
        }

        /// <summary>
        /// Same registration as RegisterExtention, except that B must implement
        /// IViewControllerExtention instead of IiOSExtention.
        /// </summary>
        public static void RegisterViewControllerExtention<T, B>(this SolmeTix.ICompositionBatch batch, bool isLazy = false)
            where T : class
            where B : T, SolmeTix.Extended.iOS.IViewControllerExtention, new()
        {
            batch.RegisterController(() => new SolmeTix.Extended.iOS.UIViewControllerExtendController<T, B>(isLazy));
        }
    }
}
