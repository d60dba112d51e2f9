/*
 * Binds a context's sub-frames to the views registered in BindingLinkParameters, each resolved by
 * a path of frame names. ExtraParameters is the fallback when the first name has no frame. The
 * linker accepts one context at a time: BindContext binds and records each view in BindedViews,
 * and UnbindContext reverses this in the opposite order. RebindCurrentContext runs both in
 * sequence against the same context.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;

using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    public class ViewFrameLinker : NSObject
    {
        public UIView View { get; private set; }
        
        public IBindingContext Context { get; private set; }
        
        public readonly List<BindingParameters> BindingLinkParameters = new List<BindingParameters>();
        
        public readonly List<NSObject> BindedViews = new List<NSObject>();

        public readonly Dictionary<string, object> ExtraParameters = new Dictionary<string, object>();

        public void SetView(UIView view)
        {
            // Only the first non-null view is kept. Later calls never replace it.
            View = View ?? view;
        }
        
        public void BindContext(IBindingContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            // Rebinding the same context does nothing. A different context throws until
            // UnbindContext has run.
            if (Equals(context, Context)) return;
            if(Context != null) throw new Exception("Context already binded to current view hierarchy");
            if(View == null) throw new Exception("Current linker has no first view");
            Context = context;
            
            for (var i = 0; i < BindingLinkParameters.Count; i++)
            {
                var bindingParameters = BindingLinkParameters[i];
                var uiView = bindingParameters.View;
                var names = bindingParameters.BindingFrameNames;

                if (names.IsNullOrEmpty())
                    continue;
                // Resolves the path one name at a time: with ["Header","Title"], "Header" comes
                // from the context and "Title" from the Header frame. The walk stops at the first
                // frame that isn't an IBindingContext, and that frame is bound.
                var frame = context.GetSubFrameByName(names[0]);

                for (var j = 1; j < names.Length; j++)
                {
                    if (!(frame is IBindingContext subContext)) break;
                    frame = subContext.GetSubFrameByName(names[j]);
                }

                if (frame == null)
                {
                    // When no frame is found, a value stored under the first name in
                    // ExtraParameters is bound instead. Without one, the view stays unbound.
                    if (ExtraParameters.TryGetValue(names[0], out var extra))
                    {
                        uiView.SetParentResponder(View);
                        uiView.Bind(extra);
                        BindedViews.Add(uiView);
                    }
                }
                else
                {
                    // The linker's root view becomes the bound view's parent responder.
                    uiView.SetParentResponder(View);
                    uiView.Bind(frame);
                    BindedViews.Add(uiView);
                }
            }
        }

        public void UnbindContext()
        {
            if (Context == null) return;
            ExtraParameters.Clear();
            // Views are unbound in reverse order of binding. Each is removed from the list and its
            // parent responder is cleared.
            for (var i = BindedViews.Count - 1; i >= 0; i--)
            {
                var uiView = BindedViews[i];
                uiView.Unbind();
                BindedViews.RemoveAt(i);
                uiView.SetParentResponder(null);
            }

            Context = null;
        }
        
        public void RebindCurrentContext()
        {
            var context = Context;
            if (context == null) return;
            // The extra parameters are put back after the unbind clears them, so views bound
            // through them are bound again.
            var extraParameters = new Dictionary<string, object>(ExtraParameters);
            UnbindContext();
            foreach (var extra in extraParameters) ExtraParameters[extra.Key] = extra.Value;
            BindContext(context);
        }
    }
}
