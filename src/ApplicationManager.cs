/*
 * Exposes the shared UIKit application, cast to the core application-view interface.
 */
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS;

public class ApplicationManager : IApplicationManager
{
    public IApplicationView Application => (IApplicationView)UIApplication.SharedApplication;
}
