/*
 * Message payload carrying a view controller and a flag for whether it is active.
 */
using UIKit;

namespace SolmeTix.Extended.iOS;

internal struct ViewControllerActiveChangedGlobalMessage
{
    public bool Active;
    public UIViewController ViewController;
}
