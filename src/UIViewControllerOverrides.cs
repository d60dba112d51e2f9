/*
 * Patches UIViewController through an Objective-C category so that lifecycle selectors run the
 * original implementation first, then raise static events and drive view-model binding.
 * viewDidLoad runs an optional load action and installs a back-swipe delegate on navigation
 * controllers, then binds the controller through ReBindController. viewWillAppear and
 * viewWillDisappear resume and pause the view model. didMoveToParentViewController: with a nil
 * parent unbinds, and so does viewDidDisappear on a dismissed, non-navigation controller. View
 * model, linker, bundle and runtime attributes are kept as associated objects on the controller.
 * Each Override* method must be called before the matching hook takes effect.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    [Category(typeof(UIViewController))]
    public static class UIViewControllerOverrides
    {
        /// <summary>
        /// Raised with the controller and its new parent; the parent is null when the controller is
        /// removed.
        /// </summary>
        public static event Action<UIViewController, UIViewController> OnDidMoveToParentViewController;
        
        [MonoNativeFunctionWrapper]
        private delegate void DidMoveToParentViewControllerDelegate(NativeHandle self, NativeHandle selector, NativeHandle parent);

        /// <summary>
        /// Receives an extra leading block handle that the body does not use. The original
        /// implementation is invoked first with the stored selector handle, so UIKit behaviour
        /// precedes any managed logic.
        /// </summary>
        [MonoPInvokeCallback(typeof(CapturedDidMoveToParentViewControllerDelegate))]
        private static void DidMoveToParentViewControllerOverride(NativeHandle block, NativeHandle self, NativeHandle parent)
        {
            ((DidMoveToParentViewControllerDelegate)_didMoveToParentViewControllerInjector.Original).Invoke(self, _didMoveToParentViewControllerInjector.SelectorHandle, parent);

            // A null result means the native object has no managed UIViewController counterpart,
            // and nothing more is done.
            var selfView = self.OfType<UIViewController>();
            if (selfView == null) return;
            var parentView = parent.OfType<UIViewController>();

            OnDidMoveToParentViewController?.Invoke(selfView, parentView);
            
            // Only removal from a parent, signalled by a nil parent, leads to unbinding.
            if(parentView != null) return;

            var typeName = selfView.GetType().Name;

            Log.Message("UNBIND " + typeName);
            // The elapsed time is the difference of two TickCount readings in milliseconds, for
            // example 1000 then 1012 logs TIME: 12.
            var unbindMs = Environment.TickCount;
            selfView.Unbind();
            Log.Message($"UNBINDED {typeName} TIME: {Environment.TickCount - unbindMs}");
        }

        private delegate void CapturedDidMoveToParentViewControllerDelegate(NativeHandle block, NativeHandle self, NativeHandle parent);
        /// <summary>
        /// Holds the original implementation and the selector handle. It stays null until
        /// OverrideDidMoveToParentViewController runs.
        /// </summary>
        private static MethodInjector _didMoveToParentViewControllerInjector;

        internal static void OverrideDidMoveToParentViewController()
        {
            _didMoveToParentViewControllerInjector = new MethodInjector(
                nameof(UIViewController),
                "didMoveToParentViewController:",
                typeof(DidMoveToParentViewControllerDelegate),
                (CapturedDidMoveToParentViewControllerDelegate)DidMoveToParentViewControllerOverride);
        }

        [MonoNativeFunctionWrapper]
        private delegate void ViewDidAppearDelegate(NativeHandle self, NativeHandle selector, bool animated);

        public static event Action<UIViewController> OnViewDidAppear;
        
        [MonoPInvokeCallback(typeof(CapturedViewDidAppearDelegate))]
        private static void ViewDidAppearOverride(NativeHandle block, NativeHandle self, NativeHandle view, bool animated)
        {
            ((ViewDidAppearDelegate)_viewDidAppearInjector.Original).Invoke(self, _viewDidAppearInjector.SelectorHandle, animated);
            var selfView = self.OfType<UIViewController>();
            if (selfView != null) OnViewDidAppear?.Invoke(selfView);
        }

        private delegate void CapturedViewDidAppearDelegate(NativeHandle block, NativeHandle self, NativeHandle view, bool animated);
        private static MethodInjector _viewDidAppearInjector;

        internal static void OverrideViewDidAppear()
        {
            _viewDidAppearInjector = new MethodInjector(
                nameof(UIViewController),
                "viewDidAppear:",
                typeof(ViewDidAppearDelegate),
                (CapturedViewDidAppearDelegate)ViewDidAppearOverride);
        }

        [MonoNativeFunctionWrapper]
        private delegate void ViewDidDisappearDelegate(NativeHandle self, NativeHandle selector, bool animated);

        public static event Action<UIViewController> OnViewDidDisappear;
        
        [MonoPInvokeCallback(typeof(CapturedViewDidDisappearDelegate))]
        private static void ViewDidDisappearOverride(NativeHandle block, NativeHandle self, NativeHandle view, bool animated)
        {
            ((ViewDidDisappearDelegate)_viewDidDisappearInjector.Original).Invoke(self, _viewDidDisappearInjector.SelectorHandle, animated);

            var selfView = self.OfType<UIViewController>();
            if (selfView == null) return;

            OnViewDidDisappear?.Invoke(selfView);

            // Controllers inside or acting as a navigation controller are skipped here; they are
            // unbound when a nil parent is reported. A controller is unbound only while it is
            // being dismissed and is still bound.
            if (
                (selfView.NavigationController != null) ||
                (selfView is UINavigationController) ||
                (!selfView.IsBeingDismissed) ||
                (!selfView.IsViewBinded())) return;
            
            var typeName = selfView.GetType().Name;

            Log.Message("UNBIND " + typeName);
            var unbindMs = Environment.TickCount;
            selfView.Unbind();
            Log.Message($"UNBINDED {typeName} TIME: {Environment.TickCount - unbindMs}");
        }

        private delegate void CapturedViewDidDisappearDelegate(NativeHandle block, NativeHandle self, NativeHandle view, bool animated);
        private static MethodInjector _viewDidDisappearInjector;

        internal static void OverrideViewDidDisappear()
        {
            _viewDidDisappearInjector = new MethodInjector(
                nameof(UIViewController),
                "viewDidDisappear:",
                typeof(ViewDidDisappearDelegate),
                (CapturedViewDidDisappearDelegate)ViewDidDisappearOverride);
        }

        [MonoNativeFunctionWrapper]
        private delegate void ViewDidLoadDelegate(NativeHandle self, NativeHandle selector);

        public static event Action<UIViewController> OnViewDidLoad;
        
        [MonoPInvokeCallback(typeof(CapturedViewDidLoadDelegate))]
        private static void ViewDidLoadOverride(NativeHandle block, NativeHandle self, NativeHandle view)
        {
            ((ViewDidLoadDelegate)_viewDidLoadInjector.Original).Invoke(self, _viewDidLoadInjector.SelectorHandle);

            var selfView = self.OfType<UIViewController>();
            if (selfView == null) return;

            // The optional "InternalLoadAction" associated with the controller runs before the
            // event and before binding.
            var action = selfView.GetWrappedAssociatedObject<Action>("InternalLoadAction");
            action?.Invoke();
            // Each navigation controller gets a fresh BackGestureDelegate as its interactive pop
            // delegate, so a back swipe is routed through the visible view model.
            if (selfView is UINavigationController navController)
                navController.InteractivePopGestureRecognizer.Delegate = new BackGestureDelegate(navController);
            
            OnViewDidLoad?.Invoke(selfView);
            // Binding happens last, once the view is loaded and subscribers have run.
            selfView.ReBindController();
        }
        
        /// <summary>
        /// Decides whether the navigation controller's interactive back swipe may start.
        /// </summary>
        private class BackGestureDelegate : NSObject, IUIGestureRecognizerDelegate
        {
            private readonly UINavigationController _navController;

            public BackGestureDelegate(UINavigationController navController)
            {
                _navController = navController;
            }

            protected BackGestureDelegate(NSObjectFlag flag) : base(flag)
            {
            }

            protected internal BackGestureDelegate(NativeHandle handle) : base(handle)
            {
            }
            
            [Export("gestureRecognizerShouldBegin:")]
            public bool ShouldBegin(UIGestureRecognizer recognizer)
            {
                var visibleVC = _navController.VisibleViewController;
                if (visibleVC == null) return false;

                // The root controller cannot be popped; letting the swipe start there can leave
                // the stack in a stuck transition. Checked first, so no view model handles a back
                // press that can't happen.
                if (_navController.ViewControllers != null && _navController.ViewControllers.Length <= 1) return false;

                // With no view model on the visible controller, the swipe proceeds as normal.
                var viewModel = UIViewControllerOverrides.GetViewModel(visibleVC);
                if (viewModel == null) return true;

                // A view model that returns true from HandleBackPressed consumes the back action,
                // so the swipe is blocked.
                if (viewModel.HandleBackPressed()) return false;

                return true;
            }
        }

        private delegate void CapturedViewDidLoadDelegate(NativeHandle block, NativeHandle self, NativeHandle view);
        private static MethodInjector _viewDidLoadInjector;

        internal static void OverrideViewDidLoad()
        {
            _viewDidLoadInjector = new MethodInjector(
                nameof(UIViewController),
                "viewDidLoad",
                typeof(ViewDidLoadDelegate),
                (CapturedViewDidLoadDelegate)ViewDidLoadOverride);
        }

        [MonoNativeFunctionWrapper]
        private delegate void ViewWillAppearDelegate(NativeHandle self, NativeHandle selector, bool animated);

        public static event Action<UIViewController> OnViewWillAppear;
        
        [MonoPInvokeCallback(typeof(CapturedViewWillAppearDelegate))]
        private static void ViewWillAppearOverride(NativeHandle block, NativeHandle self, NativeHandle view, bool animated)
        {
            ((ViewWillAppearDelegate)_viewWillAppearInjector.Original).Invoke(self, _viewWillAppearInjector.SelectorHandle, animated);

            var selfView = self.OfType<UIViewController>();
            if (selfView == null) return;

            // The optional "InternalAppearAction" runs before the event and the view model's
            // resume.
            var action = selfView.GetWrappedAssociatedObject<Action>("InternalAppearAction");
            action?.Invoke();
            
            OnViewWillAppear?.Invoke(selfView);
            var viewModel = GetViewModel(selfView);
            // CurrentPageVM is updated only when the shared application is a BindableApplication
            // and the controller has a view model. OnResume still runs without a
            // BindableApplication.
            if (UIApplication.SharedApplication is BindableApplication bindableApplication && viewModel != null)
                bindableApplication.CurrentPageVM = viewModel;
            viewModel?.OnResume();
        }

        private delegate void CapturedViewWillAppearDelegate(NativeHandle block, NativeHandle self, NativeHandle view, bool animated);
        private static MethodInjector _viewWillAppearInjector;

        internal static void OverrideViewWillAppear()
        {
            _viewWillAppearInjector = new MethodInjector(
                nameof(UIViewController),
                "viewWillAppear:",
                typeof(ViewWillAppearDelegate),
                (CapturedViewWillAppearDelegate)ViewWillAppearOverride);
        }

        [MonoNativeFunctionWrapper]
        private delegate void ViewWillDisappearDelegate(NativeHandle self, NativeHandle selector, bool animated);

        public static event Action<UIViewController> OnViewWillDisappear;
        
        [MonoPInvokeCallback(typeof(CapturedViewWillDisappearDelegate))]
        private static void ViewWillDisappearOverride(NativeHandle block, NativeHandle self, NativeHandle view, bool animated)
        {
            ((ViewWillDisappearDelegate)_viewWillDisappearInjector.Original).Invoke(self, _viewWillDisappearInjector.SelectorHandle, animated);

            var selfView = self.OfType<UIViewController>();
            if (selfView == null) return;

            OnViewWillDisappear?.Invoke(selfView);
            // Pauses the view model, if any, after subscribers have been notified.
            GetViewModel(selfView)?.OnPause();
        }

        private delegate void CapturedViewWillDisappearDelegate(NativeHandle block, NativeHandle self, NativeHandle view, bool animated);
        private static MethodInjector _viewWillDisappearInjector;

        internal static void OverrideViewWillDisappear()
        {
            _viewWillDisappearInjector = new MethodInjector(
                nameof(UIViewController),
                "viewWillDisappear:",
                typeof(ViewWillDisappearDelegate),
                (CapturedViewWillDisappearDelegate)ViewWillDisappearOverride);
        }

        /// <summary>
        /// Controllers whose type, or any base type, carries IgnoreBindingInjectAttribute are never
        /// bound here.
        /// </summary>
        private static void ReBindController(this UIViewController controller)
        {
            if (controller.GetType().IsDefined(typeof(IgnoreBindingInjectAttribute), true)) return;
            
            var viewModel = GetViewModel(controller);
            if (viewModel == null)
            {
                // "VMType" is usually set through setValue:forUndefinedKey:, which stores unknown
                // keys as associated objects. A null or blank value leaves the controller unbound.
                var vmType = NSObjectHelper.GetAssociatedObject<NSString>(controller, "VMType")?.ToString();
                if (!vmType.IsNullOrWhiteSpace())
                {
                    var type = PageHelper.FindPageViewModelType(vmType);
                    if (type == null) return;
                    // A name that PageHelper cannot resolve stops binding. Otherwise a new
                    // instance is created, stored as "ViewModel" and bound.
                    var vm = (ExtendedPageVM)Activator.CreateInstance(SolmeTix.Trimming.ReflectionTypes.Get(type));
                    NSObjectHelper.SetWrappedAssociatedObject(controller, "ViewModel", vm);
                    controller.BindAndLink(vm);
                    return;
                }
            }
            else
            {
                // Returns early when the linker-bound frame already equals the stored view model,
                // so repeated viewDidLoad or SetViewModel calls don't rebind the same view model.
                if (Equals(FrameBinder.GetBindedFrame(controller), viewModel))
                {
                    return;
                }
                NSObjectHelper.SetWrappedAssociatedObject(controller, "ViewModel", viewModel);
                controller.BindAndLink(viewModel);
            }
        }
        
        /// <summary>
        /// Builds the controller's linker once and reuses it afterwards. Arguments are passed to
        /// the view model before binding.
        /// </summary>
        private static void BindAndLink(this UIViewController controller, ExtendedPageVM viewModel)
        {
            var viewFrameLinker = controller.GetLinker();

            // On first bind, bindings are taken from the view hierarchy and from the custom views
            // and runtime attributes of left and right bar items. The linker is then cached under
            // "AttachedLinker".
            if (viewFrameLinker == null)
            {
                viewFrameLinker = LayoutAttributesHelper.ExtractBindings(controller.View, controller);

                var itemsLeft = controller.NavigationItem.LeftBarButtonItems;
                if (!itemsLeft.IsNullOrEmpty())
                {
                    for (var i = 0; i < itemsLeft.Length; i++)
                    {
                        controller.ExtractBarItemBindings(viewFrameLinker, itemsLeft[i]);
                    }
                }
                
                var itemsRight = controller.NavigationItem.RightBarButtonItems;
                if (!itemsRight.IsNullOrEmpty())
                {
                    for (var i = 0; i < itemsRight.Length; i++)
                    {
                        controller.ExtractBarItemBindings(viewFrameLinker, itemsRight[i]);
                    }
                }

                NSObjectHelper.SetAssociatedObject(controller, "AttachedLinker", viewFrameLinker);
            }
            else
            {
                // An existing linker means a previous binding, which is removed before the new
                // view model is bound.
                controller.Unbind();
            }
            
            // A stored bundle reaches the view model through PassArguments before Bind, so the
            // arguments are in place when binding starts.
            var bundle = controller.GetBundle();
            if (bundle != null) viewModel.PassArguments(bundle);
            
            controller.Bind(viewModel);
        }
        
        private static void ExtractBarItemBindings(this UIViewController controller, ViewFrameLinker linker, UIBarButtonItem item)
        {
            var uiView = item.CustomView;
            
            if (uiView != null)
                LayoutAttributesHelper.ExtractBindings(linker, uiView, controller);

            // Runtime attributes are read from the bar item even when it has no custom view.
            LayoutAttributesHelper.ExtractRuntimeBindingAttributes(linker, item);
        }

        /// <summary>
        /// Exported into the category, so any key that UIViewController doesn't know is stored as
        /// an associated object under that key.
        /// </summary>
        [Export("setValue:forUndefinedKey:")]
        private static void SetValueForUndefinedKey(this UIViewController view, NSObject value, NSString key)
        {
            NSObjectHelper.SetAssociatedObject(view, key, value);
        }

        #region Context fields

        public static T GetViewModel<T>(this UIViewController controller) where T : ExtendedPageVM
        {
            return controller.GetWrappedAssociatedObject<T>("ViewModel");
        }

        /// <summary>
        /// Sets the ViewModel for the viewController and (re)binds the viewController to the new ViewModel
        /// </summary>
        public static void SetViewModel(this UIViewController controller, ExtendedPageVM viewModel)
        {
            // With a loaded view, the new view model is bound at once. Otherwise it is only stored
            // and gets bound later by the viewDidLoad hook.
            if (controller.IsViewLoaded)
            {
                NSObjectHelper.SetWrappedAssociatedObject(controller, "ViewModel", viewModel);
                controller.ReBindController();
                return;
            }
            NSObjectHelper.SetWrappedAssociatedObject(controller, "ViewModel", viewModel);
        }

        public static ExtendedPageVM GetViewModel(this UIViewController controller)
        {
            return controller.GetWrappedAssociatedObject<ExtendedPageVM>("ViewModel");
        }
        
        /// <summary>
        /// Returns null until BindAndLink has created and stored the linker.
        /// </summary>
        public static ViewFrameLinker GetLinker(this UIResponder responder)
        {
            return responder.GetAssociatedObject<ViewFrameLinker>("AttachedLinker");
        }

        public static void AddLink(this UIViewController controller, UIView view, string frameName)
        {
            // Requires an existing linker, so it applies only after the first bind. Links added
            // after the context is bound take effect only on a later BindContext, such as through
            // RebindCurrentContext.
            var bindingParameters = controller.GetLinker().BindingLinkParameters;
            bindingParameters.Add(new BindingParameters(view){BindingFrameNames =  new []{frameName}});
        }
        
        public static void AddLink(this UIViewController controller, UIView view, string[] frameNames)
        {
            var bindingParameters = controller.GetLinker().BindingLinkParameters;
            bindingParameters.Add(new BindingParameters(view){BindingFrameNames =  frameNames});
        }

        public static void SetBundle(this UIViewController controller, IPageVMBundle bundle)
        {
            controller.SetWrappedAssociatedObject("Bundle", bundle);
        }
        
        /// <summary>
        /// Read by BindAndLink on each bind to pass arguments to the view model.
        /// </summary>
        public static IPageVMBundle GetBundle(this UIViewController controller)
        {
            return controller.GetWrappedAssociatedObject<IPageVMBundle>("Bundle");
        }

        #endregion
    }
}
