/*
 * Publishes a controller's active state once when binding, and again on every change of the page's
 * Active property.
 */
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class UIViewControllerObservingController : BindingController<UIViewController, IPageVM>
    {
        protected override void Bind()
        {
            SubscribeOnPropertyChanged(Frame, nameof(Frame.Active), OnActiveChanged);
            OnActiveChanged();
        }

        void OnActiveChanged()
        {
            Publish(new ViewControllerActiveChangedGlobalMessage { ViewController = View, Active = Frame.Active });
        }
    }
}
