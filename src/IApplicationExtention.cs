/*
 * Contract for extensions that receive an application view paired with its view model.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS;


public interface IApplicationExtention: IExtention
{
    void OnExtended(BindableApplication view, ApplicationVM viewModel);
}
