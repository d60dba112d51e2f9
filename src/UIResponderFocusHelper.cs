/*
 * Finds the current first responder by adding a SetAsCurrentFocus method to UIResponder and
 * sending that action with no target, which UIKit delivers to the first responder.
 * UpdateCurrentFocus clears the old value first. If no responder takes the action, CurrentFocus
 * stays null and no event fires.
 */
using System;
using ObjCRuntime;
using UIKit;
using Foundation;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    [Category(typeof(UIResponder))]
    public static class UIResponderFocusHelper
    {
        public const string RESPOND_SELECTOR_NAME = "SetAsCurrentFocus";

        static UIResponder? _currentFocus;

        public static event Action<UIResponder?>? CurrentFocusChanged;

        public static UIResponder? CurrentFocus
        {
            get
            {
                return _currentFocus;
            }
        }

        public static UIResponder? ResponderWantedToBeFirst { get; internal set; }

        public static void UpdateCurrentFocus()
        {
            _currentFocus = null;
            UIApplication.SharedApplication.SendAction(new Selector(RESPOND_SELECTOR_NAME), null, null, null);
        }

        [Export(RESPOND_SELECTOR_NAME)]
        internal static void SetAsCurrentFocus(this UIResponder responder)
        {
            _currentFocus = responder;
            CurrentFocusChanged?.Invoke(responder);
        }
    }
}
