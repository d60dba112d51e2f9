/*
 * Holds one native object and the frame names it binds to, as LayoutAttributesHelper collects
 * them.
 */
using UIKit;
using Foundation;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    public class BindingParameters
    {
        public readonly NSObject View;

        public string[]? BindingFrameNames;

        public BindingParameters(NSObject view)
        {
            View = view;
        }
    }
}
