/*
 * Attaches a view-controller extension to a UIViewController and hands it the controller and its
 * frame when extension happens.
 */
using SolmeTix;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [RunsBeforeAll]
    public class UIViewControllerExtendController<T, B> : ExtendController<UIViewController, T, B>
        where T : class
        where B : T, IViewControllerExtention, new()
    {
        public UIViewControllerExtendController(bool isLazy = false) : base(isLazy)
        {
        }

        protected override void OnExtended()
        {
            Extention.OnExtended(View, Frame);
        }
    }
}
