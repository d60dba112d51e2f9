/*
 * Adds a UIView category that stores unknown key-value coding keys as associated objects. It also
 * forwards them to subscribers and to LayoutAttributesHelper as custom attributes. The remaining
 * extensions read and write associated-object keys such as the parent responder, owning
 * controller, navigation bar type and binding frame names, and walk view and responder trees.
 */
using System;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [Category(typeof(UIView))]
    public static class UIViewOverrides
    {
        public static event Action<UIView, NSObject, NSString> OnSetValueForUndefinedKey;
        
        [Export("setValue:forUndefinedKey:")]
        private static void SetValueForUndefinedKey(this UIView view, NSObject value, NSString key)
        {
            // The value is stored first, so subscribers and ObtainCustomAttribute can already read
            // it back by key.
            NSObjectHelper.SetAssociatedObject(view, key, value);
            OnSetValueForUndefinedKey?.Invoke(view, value, key);
            
            LayoutAttributesHelper.ObtainCustomAttribute(view, key.ToString(), value);
        }

        public static void SetParentResponder(this NSObject view, NSObject parent)
        {
            NSObjectHelper.SetAssociatedObject(view, "ParentResponder", parent);
        }
        
        public static NSObject GetParentResponder(this NSObject view)
        {
            // Reads the value as UIResponder, so a non-responder parent stored through
            // SetParentResponder is not returned as such.
            return NSObjectHelper.GetAssociatedObject<UIResponder>(view, "ParentResponder");
        }

        public static void SetViewController(this UIResponder view, UIViewController owner)
        {
            NSObjectHelper.SetAssociatedObject(view, "Controller", owner);
        }
        
        public static UIViewController GetViewController(this UIResponder view)
        {
            return NSObjectHelper.GetAssociatedObject<UIViewController>(view, "Controller");
        }
        
        public static T GetViewController<T>(this UIResponder view) where T: UIViewController
        {
            return NSObjectHelper.GetAssociatedObject<T>(view, "Controller");
        }
        
        public static void SetNavigationBarType(this UIViewController viewController, string navBarTypeName)
        {
            viewController.SetWrappedAssociatedObject("NavBarType", navBarTypeName);
        }
        
        public static string GetNavigationBarType(this UIViewController viewController)
        {
            return viewController.GetWrappedAssociatedObject<string>("NavBarType");
        }
        
        public static string GetBindFrameNames(this NSObject view)
        {
            return view.GetAssociatedObject<NSString>("BindFrame")?.ToString();
        }
        
        public static bool NeedsInjectRefreshable(this NSObject view)
        {
            // Only the presence of the "InjectRefreshable" value matters; its content is ignored.
            return view.GetAssociatedObject<NSValue>("InjectRefreshable") !=null ;
        }
        
        /// <summary>
        /// Searches depth-first in pre-order. includeSelf affects only the starting view, because
        /// the recursive calls use the default of true. For example, a T nested in the first
        /// subview is returned before a T that is the second subview.
        /// </summary>
        public static T FindChildViewOfType<T>(this UIView self, bool includeSelf = true) where T : UIView
        {
            var current = self;

            if (includeSelf && current is T) return (T)current;

            var subviews = current.Subviews;
            if (subviews == null) return default(T);
        
            for (int i = 0; i < subviews.Length; i++)
            {
                current = FindChildViewOfType<T>(subviews[i]);
                if (current != null) return (T)current;
            }
        
            return default(T);
        }
        
        /// <summary>
        /// Walks the NextResponder chain and returns the first UIViewController, or null when the
        /// chain ends without one.
        /// </summary>
        public static UIViewController FindOwningViewController(this UIResponder responder)
        {
            while (responder != null && !(responder is UIViewController)) responder = responder.NextResponder;
            return (UIViewController) responder;
        }
    }
}
