/*
 * Two base classes for view-controller extensions. Each keeps the controller from OnExtended until
 * CleanUp clears it. iOSExtention exposes it as ViewController, which SimpleInteractionsExtention
 * passes to its alert requests.
 */
using SolmeTix.Extended.Core;
using SolmeTix.iOS;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class iOSExtention : NSObject, IiOSExtention, IViewControllerExtention, IExtention
    {
        protected UIViewController ViewController { get; private set; }

        public virtual void OnExtended(UIViewController view, IExtendableVM viewModel)
        {
            ViewController = view;
        }

        public virtual void CleanUp()
        {
            ViewController = null;
        }
    }

    public abstract class ViewControllerExtention : NSObject, IViewControllerExtention, IExtention
    {
        protected UIViewController Controller { get; private set; }

        public virtual void OnExtended(UIViewController view, IExtendableVM viewModel)
        {
            Controller = view;
        }

        public virtual void CleanUp()
        {
            Controller = null;
        }
    }
}
