/*
 * Contract for styling a navigation controller's appearance for one controller under a given
 * transition style.
 */
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS;
public interface INavStylizationService
{
    void StylizeViewControllerAppearance(UINavigationController navController, TransitionStyle style, UIViewController controller);
}
