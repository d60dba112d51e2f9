/*
 * Contract for extensions invoked with a view controller and its extendable view model.
 */
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS;
public interface IViewControllerExtention : IExtention
{
    void OnExtended(UIViewController view, IExtendableVM viewModel);

}
