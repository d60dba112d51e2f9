using SolmeTix;
using SolmeTix.Extended.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Navigation for the whole app, driven through the top navigation controller of the connected
    /// scene window. It also acts as the popover presentation delegate so dialogs stay popovers.
    /// </summary>
    public class GlobalNavigationManager : NSObject, IGlobalNavigationManager, IUIPopoverPresentationControllerDelegate
    {
        /// <summary>
        /// Re-read on every access, so it follows the current window and may be null before a scene
        /// is connected.
        /// </summary>
        UINavigationController _navContoller => (UIApplication.SharedApplication as BindableApplication)?.SceneContext?.Window?.TopNavigationController();

        public GlobalNavigationManager()
        {
        }

        /// <summary>
        /// Returns true when the action was queued for later, so the caller must return at once.
        /// Returns false when the caller may run now: on the main thread with a navigation
        /// controller present.
        /// </summary>
        bool Defer(Action action)
        {
            var application = UIApplication.SharedApplication as BindableApplication;
            // Throws before any queuing when the application type is wrong or UI requests are not
            // allowed yet.
            if (application is null || !application.CanRequestUi)
                throw new InvalidOperationException("Initialize SolmeTix before requesting navigation.");

            if (NSThread.IsMain && _navContoller is not null)
                return false;

            // The queued action runs once the window is ready and throws if there is still no
            // navigation controller at that point.
            application.WhenWindowReady(() =>
            {
                if (_navContoller is null)
                    throw new InvalidOperationException("Global navigation requires a UINavigationController root in the connected scene.");

                action();
            }, null);
            return true;
        }

        public INavigationManager ExternalManager => null;

        /// <summary>
        /// Prefers the navigation manager of the topmost view controller's view model, then that of
        /// the visible controller, and falls back to this instance.
        /// </summary>
        public INavigationManager CurrentManager
        {
            get
            {
                if (_navContoller is null)
                    return this;

                var topMostVc = (UIApplication.SharedApplication as BindableApplication)
                    ?.SceneContext?.Window?.TopmostViewController();

                var foundNavManager = topMostVc?.GetViewModel()?.NavigationManager;

                var visibleVc = _navContoller.VisibleViewController;
                var visibleNavManager = visibleVc?.GetViewModel()?.NavigationManager;

                return (foundNavManager ?? visibleNavManager) ?? this;
            }
        }

        public ExtendedPageVM CurrentPageVM
        {
            get
            {
                // Checks if a modal is being presented
                var presentedModalController = _navContoller?.PresentedViewController
                    // If it's not the case, we check if we have a controller in the stack
                    ?? _navContoller?.ChildViewControllers?.LastOrDefault();

                // Return vm, or null if modal is not presenting and there's no controller in the stack
                return presentedModalController?.GetViewModel();
            }
        }

        public object CurrentView
        {
            get
            {
                // Checks if a modal is being presented
                var presentedModalController = _navContoller?.PresentedViewController
                    // If it's not the case, we check if we have a controller in the stack
                    ?? _navContoller?.ViewControllers?.LastOrDefault();

                // Return controller, or null if modal is not presenting and there's no controller in the stack
                return presentedModalController;
            }
        }

        /// <summary>
        /// Stack count plus one when a modal is presented, for example 3 pushed pages and a modal
        /// give 4; no navigation controller gives 0.
        /// </summary>
        public int ViewsCount
        {
            get
            {
                // Return 0 if there's no navigation controller
                return _navContoller is not null ?
                    (
                        (_navContoller.ViewControllers?.Length)                 // We count the number of view controllers in the stack
                        + (_navContoller.PresentedViewController is not null ?  // If there's a presented view controller, we add 1
                            1 : 0) ).GetValueOrDefault() : 0;
            }
        }

        public bool HasAnyView => ViewsCount > 0;

        public object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new()
        {
            return this.FindViewController<T>(vmTag).Item1;
        }

        /// <summary>
        /// Returns a pair with the found view controller and the found view model that matches the given tag
        /// </summary>
        (UIViewController, T) FindViewController<T>(string vmTag = null) where T : ExtendedPageVM
        {
            var controllers = _navContoller?.ViewControllers ?? Array.Empty<UIViewController>();

            for (var i = controllers.Length - 1; i >= 0; i--)
            {
                var controller = controllers[i];
                var vm = controller.GetViewModel() as T;

                if (vm is null)
                    continue;

                if (vmTag is null)
                    return (controller, vm);

                if (vm.Tag == vmTag)
                    return (controller, vm);
            }

            return (null, null);
        }

        public void GoBack(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
        {
            // Each public navigation method starts this way and re-enters itself when deferred, so
            // the rest of the body only runs on the main thread with a navigation controller.
            if (Defer(() => GoBack(inflateBundle, animated)))
                return;

            // With no modal and at most one page on the stack there is nothing to go back to, so
            // the request is handed to Close.
            if (!CanGoBack())
            {
                Close(inflateBundle);
                return;
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // A presented modal is dismissed before any pop, and the arguments go to the top page
            // of the stack once the dismissal completes.
            if (_navContoller.PresentedViewController is not null)
                _navContoller.PresentedViewController.DismissViewController(animated, () =>
                    {
                        var vm = _navContoller.ViewControllers?.LastOrDefault()?.GetViewModel();
                        if (vm is null)
                            return;
                        if (inflateBundle != null)
                            vm.ReturnArguments(bundle);
                    });
            else
            {
                // Get the previous controller and its ViewModel
                var previousController = GetPreviousController();
                var vm = previousController.GetViewModel();
                _navContoller.PopViewController(animated, () =>
                {
                    // Lastly Return the existing bundle back (if necessary)
                    if (vm is null)
                        return;
                    if (inflateBundle != null)
                        vm.ReturnArguments(bundle);
                });
            }

        }

        /// <summary>
        /// True when a modal is presented or the stack holds at least two pages.
        /// </summary>
        bool CanGoBack()
        {
            if (_navContoller?.PresentedViewController is null)
            {
                if (_navContoller is null)
                    return false;
                return _navContoller.ViewControllers?.Count() is int count && count > 1;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns the second-to-last controller, or null for a stack of zero or one pages.
        /// </summary>
        UIViewController GetPreviousController()
        {
            var viewControllers = _navContoller.ViewControllers;
            if (viewControllers is null || viewControllers.Length <= 1)
                return null;
            return viewControllers[viewControllers.Length - 2];
        }

        public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM
        {
            if (Defer(() => GoBackTo<T>(vmTag, inflateBundle, animated)))
                return;

            var bundle = BundleHelper.CreateBundle(inflateBundle);
            var dismissing = _navContoller.PresentedViewController is not null;

            // Pops either in the navigation controller view controllers or in the modal vc
            // And passes the underlying bundle object to any popped view model.
            Func<bool, T> act = animated =>
            {
                var (controller, vm) = this.FindViewController<T>(vmTag);
                if (controller != null)
                {
                    _navContoller.PopToViewController(controller, animated, () =>
                    {
                        // Under a modal the dismissal returns the bundle instead
                        if (dismissing)
                            return;
                        if (vm is null)
                            return;
                        if (inflateBundle != null)
                            vm.ReturnArguments(bundle);
                    });
                }
                return vm;
            };

            if (_navContoller.PresentedViewController is not null)
            {
                // The stack is popped under the modal without animation, then the modal is
                // dismissed with animation and the target view model gets the bundle.
                var vm = act(false);
                _navContoller.PresentedViewController.DismissViewController(animated, () =>
                {
                    // Return the bundle only after the animation completes
                    if (vm is null)
                        return;
                    if (inflateBundle != null)
                        vm.ReturnArguments(bundle);
                });
            }
            else
            {
                act(animated);
            }
        }

        public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
        {
            if (Defer(() => GoBackToRoot(inflateBundle, animated)))
                return;

            Action code = () =>
            {
                var vm = _navContoller.ViewControllers?.FirstOrDefault()?.GetViewModel();
                if (vm is null)
                    return;
                var bundle = BundleHelper.CreateBundle(inflateBundle);
                if (inflateBundle != null)
                    vm.ReturnArguments(bundle);
            };
            if (_navContoller.PresentedViewController is not null)
            {
                // The stack is reset to the root first so that the dismissal reveals the root page
                // directly.
                _navContoller.PopToRootViewController(false);
                _navContoller.PresentedViewController.DismissViewController(animated, code);
                return;
            }
            _navContoller.PopToRootViewController(animated, code);
        }

        public void ShowView<T>(NavParams navParameters = NavParams.AddToBackStack, TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            if (Defer(() => ShowView<T>(navParameters, style, inflateBundle, animated)))
                return;

            // We load last view controller already in place
            var lastController = _navContoller.ViewControllers.LastOrDefault();
            // We instantiate the bundle to be injected (If any)
            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // If the view point to the same controller and the request said to replace but not add to stack
            if (lastController is not null
                && navParameters.HasFlag(NavParams.ReplaceButNoAddToBackStack)
                && lastController.GetViewModel() is var vm
                && vm?.GetType() == typeof(T))
            {
                if (bundle is not null)
                    vm.PassArguments(bundle);

                return; // We don't need to show the view again, we just replaced the vm
            }

            // Create the new ViewController
            UIViewController newController = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), style);

            // Set the new Bundle for injection
            if (bundle is not null)
                newController.SetBundle(bundle);

            // Without AddToBackStack the page is presented modally, always animated; with Replace
            // the stack is cleared only after the presentation completes, so the animation starts
            // from the old page.
            if (!navParameters.HasFlag(NavParams.AddToBackStack))
                _navContoller.PresentViewController(newController, true, () =>
                {
                    // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
                    if (navParameters.HasFlag(NavParams.Replace))
                        _navContoller.SetViewControllers(new UIViewController[] { }, animated);
                });
            else
            {
                // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
                if (navParameters.HasFlag(NavParams.Replace))
                    _navContoller.SetViewControllers(new UIViewController[] { newController }, animated);
                else
                    _navContoller.PushViewController(newController, animated);
            }

        }

        public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            if (Defer(() => GoBackAndShowView<T>(addToBackStack, transitionStyle, inflateBundle, animated)))
                return;

            // With nothing to go back to, this degrades to a plain show with the equivalent flag.
            if (!CanGoBack())
            {
                this.ShowView<T>(addToBackStack ? NavParams.AddToBackStack : NavParams.NoRule, transitionStyle, inflateBundle, animated);
                return;
            }

            // We instantiate the bundle to be injected (If any)
            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // Create the new ViewController
            UIViewController newController = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), transitionStyle);

            // Set the new Bundle for injection
            if (bundle is not null)
                newController.SetBundle(bundle);

            // When presented modally, the old top page is popped without animation after
            // presentation, so closing the modal skips it.
            if (!addToBackStack)
                _navContoller.PresentViewController(newController, animated, () =>
                {
                    // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
                    _navContoller.PopViewController(false);
                });
            else
                _navContoller.SetViewControllers(ReplaceLast(_navContoller.ViewControllers, newController), animated);

        }

        /// <summary>
        /// Works on a copy so the stack array passed in is left unchanged; the array must not be
        /// empty.
        /// </summary>
        UIViewController[] ReplaceLast(UIViewController[] viewControllers, UIViewController newController)
        {
            var vcsCopy = viewControllers.ToArray();
            vcsCopy[vcsCopy.Length - 1] = newController;
            return vcsCopy;
        }

        public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where BACK_TYPE : ExtendedPageVM
            where NEW_PAGE_TYPE : ExtendedPageVM, new()
        {
            if (Defer(() => GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(addToBackStack, transitionStyle, vmTag, inflateBundle, animated)))
                return;

            if (!CanGoBack())
            {
                this.ShowView<NEW_PAGE_TYPE>(addToBackStack ? NavParams.AddToBackStack : NavParams.NoRule, transitionStyle, inflateBundle, animated);
                return;
            }

            // We instantiate the bundle to be injected (If any)
            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // Create the new ViewController
            UIViewController newController = ApplyStyle(iOSPageHelper.InstantiatePageViewController<NEW_PAGE_TYPE>(), transitionStyle);

            // Set the new Bundle for injection
            if (bundle is not null)
                newController.SetBundle(bundle);

            // Find back view controller
            var (backViewController, _) = FindViewController<BACK_TYPE>(vmTag);
            // The modal case pops the stack to the back controller after presentation; the stack
            // case keeps everything up to the back controller and appends the new page.
            if (!addToBackStack)
                _navContoller.PresentViewController(newController, animated, () =>
                {
                    // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
                    // Without a back controller on the stack nothing is popped.
                    if (backViewController is not null)
                        _navContoller.PopToViewController(backViewController, false);
                });
            else
                _navContoller.SetViewControllers(ReplaceAllAfter(_navContoller.ViewControllers, backViewController, newController), animated);
        }

        public void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.AddToBackStack, TransitionStyle style = null, bool animated = true)
        {
            if (Defer(() => ShowViews(viewInfos, navParameters, style, animated)))
                return;

            // An empty or null list throws.
            if (viewInfos.IsNullOrEmpty())
                throw new Exception("Using ShowViews without at least one element in viewInfos array no makes sense");

            // We turn each view into UIViewController instances
            var newViewControllers = viewInfos.Select((x, i) =>
            {
                // We instantiate the bundle to be injected (If any)
                var bundle = BundleHelper.CreateBundle(x.InflateBundleAction);

                // Create the new ViewController
                UIViewController newController = ApplyStyle(iOSPageHelper.InstantiatePageViewController(x.ViewModelType), style);

                // Set the new Bundle for injection
                if (bundle is not null)
                    newController.SetBundle(bundle);

                // We return the new viewcontroller
                return newController;
            }).ToArray();

            // We load last view controllers already in place
            var lastViewControllers = _navContoller.ViewControllers;

            // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
            if (navParameters.HasFlag(NavParams.Replace) || lastViewControllers.IsNullOrEmpty())
                _navContoller.SetViewControllers(newViewControllers, animated);
            else
                // We set the new list of controllers
                _navContoller.SetViewControllers(lastViewControllers.Concat(newViewControllers).ToArray(), animated);
        }

        /// <summary>
        /// Keeps the controllers up to and including the back controller and appends the new one.
        /// Example: for stack [A,B,C,D] with back controller B the result is [A,B,new].
        /// </summary>
        UIViewController[] ReplaceAllAfter(UIViewController[] viewControllers, UIViewController backViewController, UIViewController newController)
        {
            return viewControllers.CreateSubArray(0u, (uint)(viewControllers.IndexOf(backViewController) + 1)).Append(newController).ToArray();
        }

        public void Close(Action<IPageVMBundle> inflateBundle = null)
        {
            NSThread.MainThread.Cancel();
        }

        UIViewController ApplyStyle(UIViewController controller, TransitionStyle style, bool needsUnwrap = true)
        {
            if (needsUnwrap)
                controller = iOSPageHelper.UnwrapFromNavigationController(controller);

            if (style is not null)
                NavStylizationService.StylizeViewControllerAppearance(_navContoller, style, controller);

            return controller;
        }

        public void ShowDialogView<T>(TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            if (Defer(() => ShowDialogView<T>(style, inflateBundle, animated)))
                return;

            // We instantiate the bundle to be injected (If any)
            var bundle = BundleHelper.CreateBundle(inflateBundle);

            UIViewController newController = iOSPageHelper.InstantiatePageViewController<T>();
            // Popover style together with the delegate below, which returns None, keeps the dialog
            // a popover even on compact size classes.
            newController.ModalPresentationStyle = UIModalPresentationStyle.Popover;
            newController.ModalPresentationCapturesStatusBarAppearance = true;
            if (bundle is not null)
                newController.SetBundle(bundle);

            var pop = newController.PopoverPresentationController;
            // No arrow, anchored to the navigation controller's view. When the preferred size fits
            // inside the bounds, the zero-size source rect at the centre centres the dialog.
            pop.PermittedArrowDirections = 0;
            pop.SourceView = _navContoller.View;
            var bounds = _navContoller.View.Bounds;
            var size = newController.PreferredContentSize;
            pop.Delegate = this;
            if (size.Width < bounds.Width && size.Height < bounds.Height)
                pop.SourceRect = new CGRect(bounds.GetMidX(), bounds.GetMidY(), 0, 0);

            pop.CanOverlapSourceViewRect = true;

            // Optional insets and corner radius come from associated objects on the controller,
            // set elsewhere under the AssociatingKeys names.
            var insetValue = newController.GetAssociatedObject<NSValue>(AssociatingKeys.PopoverInsets);
            if (insetValue is not null)
                pop.PopoverLayoutMargins = insetValue.UIEdgeInsetsValue;
            else
                pop.PopoverLayoutMargins = UIEdgeInsets.Zero;

            pop.BackgroundColor = UIColor.Clear;

            // Passes false because the controller here was created directly and is not unwrapped
            // from a navigation controller.
            newController = ApplyStyle(newController, style, false);

            _navContoller.PresentViewController(newController, animated, () =>
            {
                var radius = newController.GetAssociatedObject<NSNumber>(AssociatingKeys.PopoverRadius);
                if (radius is not null)
                    SetupRadius(newController.View, newController.View.Superview.Superview.Superview, radius.NFloatValue, 2);
            });
        }

        /// <summary>
        /// The content view gets the radius and no shadow. Ancestors reached while depth is below 2
        /// are also made transparent and rounded. Recursion stops below depth 0 or at a view with no
        /// subviews, so from three levels up with depth 2 it reaches the content view.
        /// </summary>
        void SetupRadius(UIView initialView, UIView view, nfloat radius, int depth)
        {
            if (initialView == view)
            {
                view.Layer.ShadowRadius = radius;
                view.Layer.CornerRadius = radius;
                view.Layer.BorderColor = UIColor.Clear.CGColor;
                view.Layer.ShadowOpacity = 0.0f;
                return;
            }
            else if (depth < 2)
            {
                view.Layer.BackgroundColor = UIColor.Clear.CGColor;
                view.Layer.ShadowOffset = CGSize.Empty;
                view.Layer.BorderWidth = 0;
                view.Layer.AllowsGroupOpacity = true;
                view.Layer.ShadowRadius = radius;
                view.Layer.CornerRadius = radius;
                view.Layer.BorderColor = UIColor.Clear.CGColor;
                view.Layer.ShadowOpacity = 0.0f;
                view.TintColor = UIColor.Clear;
                view.BackgroundColor = UIColor.Clear;
            }

            if (view.Subviews.IsNullOrEmpty())
                return;
            if (depth < 0)
                return;

            for (int i = 0; i < view.Subviews.Length; i++)
                SetupRadius(initialView, view.Subviews[i], radius, depth - 1);
        }

        INavStylizationService NavStylizationService => Service<INavStylizationService>.GetInstance();

        /// <summary>
        /// Exported so UIKit calls it as the popover delegate; None keeps the presentation exactly
        /// as requested.
        /// </summary>
        [Export("adaptivePresentationStyleForPresentationController:")]
        public UIModalPresentationStyle GetAdaptivePresentationStyle(UIPresentationController forPresentationController)
        {
            return UIModalPresentationStyle.None;
        }

        public void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            if (Defer(() => GoBackToRootAndShowView<T>(addToBackStack, transitionStyle, inflateBundle, animated)))
                return;

            if (!CanGoBack())
            {
                this.ShowView<T>(addToBackStack ? NavParams.AddToBackStack : NavParams.NoRule, transitionStyle, inflateBundle, animated);
                return;
            }

            // We instantiate the bundle to be injected (If any)
            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // Create the new ViewController
            UIViewController newController = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), transitionStyle);

            // Set the new Bundle for injection
            if (bundle is not null)
                newController.SetBundle(bundle);

            if (!addToBackStack)
                _navContoller.PresentViewController(newController, animated, () =>
                {
                    // We remove everything, so in case this was an addition for the animation. We remove the previous controllers
                    _navContoller.PopToRootViewController(false);
                });
            else
                _navContoller.SetViewControllers(ReplaceAllAfter(_navContoller.ViewControllers, _navContoller.ViewControllers.First(), newController), animated);

        }
    }
}
