/*
 * Keeps a process-wide registry of resolvers for custom view attributes and collects binding
 * parameters from a view tree. Resolvers are grouped by key, with several allowed per key, and
 * ObtainCustomAttribute hands a view and a value to each resolver for that key. ExtractBindings
 * walks a view and all its subviews. It adds one BindingParameters entry to the linker for every
 * object that declares bind-frame names.
 */
using System;
using System.Collections.Generic;
using UIKit;
using SolmeTix.Extended.Core;
using Foundation;

#nullable enable

namespace SolmeTix.Extended.iOS
{
    public static class LayoutAttributesHelper
    {
        static readonly Dictionary<string, List<Resolver>> _resolversOfKeys = new Dictionary<string, List<Resolver>>();

        internal static void InjectDefaultAttributes()
        {
            // The AddView resolver loads the nib named by the value and adds the nib's first
            // top-level object to the view.
            RegisterCustomResolver(new Resolver<UIView, NSString>("AddView", (view, xibName) =>
            {
                var nibViewObjects = NSBundle.MainBundle.LoadNib(xibName.ToString(), null, null);
                var childView = nibViewObjects.ValueAt(0).OfType<UIView>();
                view.AddViewWithFillParentConstraints(childView);
            }));
        }

        public static void RegisterCustomResolver(Resolver resolver)
        {
            if (_resolversOfKeys.TryGetValue(resolver.Key, out var resolvers))
            {
                resolvers.Add(resolver);
                return;
            }

            _resolversOfKeys.Add(resolver.Key, new List<Resolver> { resolver });
        }

        public static void ObtainCustomAttribute(UIView view, string key, NSObject value)
        {
            if (_resolversOfKeys.TryGetValue(key, out var resolvers))
            {
                // Resolvers run from last registered to first, so a later resolver for the same
                // key acts before earlier ones; an unknown key does nothing.
                for(int i = resolvers.Count - 1; i >= 0; i--)
                {
                    resolvers[i].Resolve(view, value);
                }
            }
        }

        public static ViewFrameLinker ExtractBindings(UIView view, UIViewController? owner = null)
        {
            var linker = new ViewFrameLinker();
            linker.SetView(view);
            ExtractBindings(linker, view, owner);
            return linker;
        }

        public static void ExtractBindings(ViewFrameLinker linker, UIView view, UIViewController? owner = null)
        {
            if (owner != null)
            {
                view.SetViewController(owner);
            }
            ExtractRuntimeBindingAttributes(linker, view);
            // The walk is depth-first: a view's entry is added before its subviews' entries, and
            // the owner is set on every view in the tree.
            foreach (var subview in view.Subviews)
            {
                ExtractBindings(linker, subview, owner);
            }
        }

        public static void ExtractRuntimeBindingAttributes(ViewFrameLinker linker, NSObject view)
        {
            var bindFrames = view.GetBindFrameNames();
            if (bindFrames.IsNullOrWhiteSpace())
            {
                return;
            }

            var bindingLinkParameters = new BindingParameters(view);

            // For example, "Order.Items" becomes ["Order", "Items"]; null or blank names return
            // earlier and add nothing.
            bindingLinkParameters.BindingFrameNames = bindFrames!.Split('.');
            linker.BindingLinkParameters.Add(bindingLinkParameters);
        }
    }
}
