/*
 * Implements navigation stylization as a no-op, leaving every controller's navigation appearance
 * unchanged.
 */
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS;

public class EmptyNavStylizationService : INavStylizationService
{
    public void StylizeViewControllerAppearance(UINavigationController navController, TransitionStyle style, UIViewController controller)
    {
    }
}
