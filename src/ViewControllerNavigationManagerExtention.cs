/*
 * Implements navigation for a page's view model on top of UIKit. The extension captures the
 * hosting UINavigationController when extended, then pushes, presents, pops and replaces page
 * controllers on it. New pages come from iOSPageHelper, pass through ApplyStyle and get their
 * argument bundle before display. Results going back are delivered by calling ReturnArguments on
 * the target page's view model from the completion of the pop or dismiss. A presented modal counts
 * as the topmost screen, and CanGoBack decides whether an operation falls back to ShowView or
 * Close.
 */
using System;
using System.Linq;
using Foundation;
using UIKit;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    public class ViewControllerNavigationManagerExtention : ViewControllerExtention, INavigationManager
    {
        /// <summary>
        /// Set only in OnExtended; members that dereference it directly need the view to have been
        /// inside a navigation controller then.
        /// </summary>
        private UINavigationController _navContoller;

        public override void OnExtended(UIViewController view, IExtendableVM viewModel)
        {
            base.OnExtended(view, viewModel);

            _navContoller = view.NavigationController;
        }

        /// <summary>
        /// Null when nothing presents this navigation or the presenter's view model is not a
        /// navigation manager.
        /// </summary>
        public INavigationManager ExternalManager  => 
            GetPresenter()?.GetViewModel()?.As<INavigationManager>();

        public ExtendedPageVM CurrentPageVM
        {
            get
            {
                // A presented modal takes priority over the last child of the stack.
                var controller = _navContoller.PresentedViewController ?? _navContoller.ChildViewControllers.LastOrDefault();
                if (controller == null)
                {
                    return null;
                }
                return controller.GetViewModel();
            }
        }

        public object CurrentView =>_navContoller.PresentedViewController ?? _navContoller.ViewControllers.LastOrDefault();

        public int ViewsCount
        {
            get
            {
                // Example: three stacked controllers plus a presented modal give 4; if
                // ViewControllers is null, the increment leaves null and the result is 0.
                int? viewControllersCount = _navContoller.ViewControllers?.Length;
                if (_navContoller.PresentedViewController != null)
                {
                    viewControllersCount++;
                }

                return viewControllersCount ?? 0;
            }
        }

        public bool HasAnyView => ViewsCount > 0;

        public object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new()
        {
            return FindViewController<T>(vmTag).controller;
        }

        private (UIViewController controller, T vm) FindViewController<T>(string vmTag = null) where T : ExtendedPageVM
        {
            var viewControllers = _navContoller.ViewControllers;
            // Walks from the top of the stack down, so the nearest match wins. Example: for stack
            // [A tagged x, B, A tagged y], FindViewController<A>() returns the second A, while tag
            // "x" returns the first.
            for (int index = viewControllers.Length - 1; index >= 0; index--)
            {
                var viewController = viewControllers[index];
                if (viewController.GetViewModel() is T vm)
                {
                    if (vmTag != null)
                    {
                        if (vm.Tag == vmTag) return (viewController, vm);
                    }
                    else return (viewController, vm);
                }
            }

            return (null, null);
        }

        public void GoBack(Action<IPageVMBundle> inflateBundle = null,
            bool animated = true)
        {
            // With nothing to go back to, the whole navigation is dismissed and inflateBundle goes
            // to the presenter instead.
            if (!this.CanGoBack())
            {
                Close(inflateBundle);
                return;
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);

            if (_navContoller.PresentedViewController != null)
            {
                _navContoller.PresentedViewController.DismissViewController(animated, () =>
                {
                    // Once the modal is gone, the top of the stack is the visible page and
                    // receives the result.
                    var vm = _navContoller.ViewControllers?.LastOrDefault()?.GetViewModel();
                    if (vm == null) return;

                    if (inflateBundle != null)
                    {
                        vm.ReturnArguments(bundle);
                    }
                });
            }
            else
            {
                // Looked up before popping, relative to the extended Controller rather than the
                // stack top.
                var controller = GetPreviousController();
                var vm = controller.GetViewModel();
                _navContoller.PopViewController(animated, () =>
                {
                    if (vm == null) return;

                    if (inflateBundle != null)
                    {
                        vm.ReturnArguments(bundle);
                    }
                });
            }
        }

        private bool CanGoBack()
        {
            if (_navContoller?.PresentedViewController != null) return true;
            return _navContoller?.ViewControllers?.Count() > 1;
        }

        private UIViewController GetPreviousController()
        {
            var controllers = _navContoller.ViewControllers;
            if (controllers == null) return null;
            UIViewController prev = null;
            // If Controller is not in the stack, the loop never breaks and the last controller is
            // returned; if it is first, the result is null.
            for (int i = 0; i < controllers.Length; i++)
            {
                var current = controllers[i];
                if (current == Controller) break;
                prev = current;
            }

            return prev;
        }

        public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null,
            bool animated = true) where T : ExtendedPageVM
        {
            var bundle = BundleHelper.CreateBundle(inflateBundle);
            // Captured before pop runs, since pop rearranges the stack under the modal.
            var dismissing = _navContoller.PresentedViewController != null;
            Func<bool, T> pop = animated =>
            {
                var (ctrl, vm) = FindViewController<T>(vmTag);
                if (ctrl != null)
                    _navContoller.PopToViewController(ctrl, animated, () =>
                    {
                        // In the modal case the dismiss callback passes the result instead, so
                        // it is passed once.
                        if (dismissing) return;
                        if (vm == null) return;

                        if (inflateBundle != null)
                        {
                            vm.ReturnArguments(bundle);
                        }
                    });

                return vm;
            };

            if (_navContoller.PresentedViewController != null)
            {
                // The stack is popped without animation beneath the modal, then the modal is
                // dismissed with the caller's animation flag.
                var vm = pop(false);
                _navContoller.PresentedViewController.DismissViewController(animated, () =>
                {
                    if (vm == null) return;

                    if (inflateBundle != null)
                    {
                        vm.ReturnArguments(bundle);
                    }
                });
                return;
            }

            pop(animated);
        }

        public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null,
            bool animated = true)
        {
            // Runs after navigation finishes, so the root's view model receives the bundle only
            // then.
            void Update()
            {
                var vm = _navContoller.ViewControllers?.FirstOrDefault()?.GetViewModel();
                if (vm == null) return;

                var bundle = BundleHelper.CreateBundle(inflateBundle);

                if (inflateBundle != null)
                {
                    vm.ReturnArguments(bundle);
                }
            }

            if (_navContoller.PresentedViewController != null)
            {
                // Under a modal, the stack is reset invisibly first, and the dismissal is always
                // animated regardless of the animated argument.
                _navContoller.PopToRootViewController(false);
                _navContoller.PresentedViewController.DismissViewController(true, Update);
            }
            else
            {
                _navContoller.PopToRootViewController(animated, Update);
            }
        }

        public void ShowView<T>(NavParams navParameters = NavParams.Push, TransitionStyle style = null,
            Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            var lastController = _navContoller.ViewControllers?.LastOrDefault();

            var bundle = BundleHelper.CreateBundle(inflateBundle);

            // Single reuses the top page only when its view model's exact type is T (a subclass
            // does not match) and just passes it the new arguments.
            if (lastController != null && navParameters.HasFlag(NavParams.Single))
            {
                var vm = lastController.GetViewModel();
                if (vm?.GetType() == typeof(T))
                {
                    if (bundle != null)
                        vm.PassArguments(bundle);

                    return;
                }
            }

            var controller = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), style);

            if (bundle != null)
            {
                controller.SetBundle(bundle);
            }

            // Without the Push flag the page is presented modally; with Clear, the stack beneath
            // is emptied after presentation completes.
            if (!navParameters.HasFlag(NavParams.Push))
            {
                _navContoller.PresentViewController(controller, animated, () =>
                {
                    if (navParameters.HasFlag(NavParams.Clear))
                    {
                        _navContoller.SetViewControllers(new UIViewController[0], true);
                    }
                });
            }
            else
            {
                if (navParameters.HasFlag(NavParams.Clear))
                {
                    // Push together with Clear replaces the whole stack with the new page.
                    _navContoller.SetViewControllers(new[] { controller }, animated);
                }
                else _navContoller.PushViewController(controller, animated);
            }
        }

        public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null,
            Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            // Fallback: addToBackStack true pushes the page, false shows it with ClearNoAnimation.
            if (!CanGoBack())
            {
                ShowView<T>(addToBackStack ? NavParams.Push : NavParams.ClearNoAnimation,
                    transitionStyle, inflateBundle, animated);
                return;
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);
            var controller = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), transitionStyle);

            if (bundle != null)
            {
                controller.SetBundle(bundle);
            }

            // Modal path: the new page is presented, then the old top is popped without animation
            // underneath it; otherwise the top is replaced in place.
            if (!addToBackStack)
            {
                _navContoller.PresentViewController(controller, animated,
                    () => { _navContoller.PopViewController(false); });
            }
            else _navContoller.SetViewControllers(ReplaceLast(_navContoller.ViewControllers, controller), animated);
        }

        private UIViewController[] ReplaceLast(UIViewController[] viewControllers,
            UIViewController newController)
        {
            // Copied so the navigation controller's own array is not changed. Example: [A, B, C]
            // with D gives [A, B, D].
            var newArray = viewControllers.ToArray();
            newArray[newArray.Length - 1] = newController;
            return newArray;
        }

        public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack,
            TransitionStyle transitionStyle = null, string vmTag = null,
            Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where BACK_TYPE : ExtendedPageVM
            where NEW_PAGE_TYPE : ExtendedPageVM, new()
        {
            if (!CanGoBack())
            {
                ShowView<NEW_PAGE_TYPE>(addToBackStack ? NavParams.Push : NavParams.ClearNoAnimation,
                    transitionStyle, inflateBundle, animated);
                return;
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);
            var controller = ApplyStyle(iOSPageHelper.InstantiatePageViewController<NEW_PAGE_TYPE>(), transitionStyle);

            if (bundle != null)
            {
                controller.SetBundle(bundle);
            }

            // If no screen of BACK_TYPE is found, the controller is null: the modal case pops
            // nothing, and the replace keeps only the new screen.
            var (backViewController, _) = FindViewController<BACK_TYPE>(vmTag);
            // Modal path presents first and trims the stack underneath afterwards; the stack path
            // rebuilds it in one SetViewControllers call.
            if (!addToBackStack)
            {
                _navContoller.PresentViewController(controller, animated,
                    () => { if (backViewController != null) _navContoller.PopToViewController(backViewController, false); });
            }
            else
            {
                _navContoller.SetViewControllers(
                    ReplaceAllAfter(_navContoller.ViewControllers, backViewController, controller), animated);
            }
        }

        public void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null,
            Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
        {
            if (!CanGoBack())
            {
                ShowView<T>(addToBackStack ? NavParams.Push : NavParams.ClearNoAnimation,
                    transitionStyle, inflateBundle, animated);
                return;
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);
            var controller = ApplyStyle(iOSPageHelper.InstantiatePageViewController<T>(), transitionStyle);

            if (bundle != null)
            {
                controller.SetBundle(bundle);
            }

            if (!addToBackStack)
            {
                // The stack under the modal is collapsed to the root only after presentation
                // completes.
                _navContoller.PresentViewController(controller, animated,
                    () => { _navContoller.PopToRootViewController(false); });
            }
            else
            {
                // Example: [A, B, C] with D gives [A, D].
                _navContoller.SetViewControllers(ReplaceAllAfter(_navContoller.ViewControllers,
                    _navContoller.ViewControllers.First(), controller), animated);
            }
        }

        public void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.Push,
            TransitionStyle style = null, bool animated = true)
        {
            // A null or empty array throws before any controller is created.
            if (viewInfos.IsNullOrEmpty())
            {
                throw new Exception("Using ShowViews without at least one element in viewInfos array no makes sense");
            }

            var newViewControllers = viewInfos.Select((x, i) =>
                {
                    var bundle = BundleHelper.CreateBundle(x.InflateBundleAction);
                    var controller = ApplyStyle(iOSPageHelper.InstantiatePageViewController(x.ViewModelType), style);
                    if (bundle != null)
                    {
                        controller.SetBundle(bundle);
                    }

                    return controller;
                })
                .ToArray();
            var oldViewControllers = _navContoller.ViewControllers;

            // Example: with Clear or an empty stack, [D, E] becomes the stack; otherwise [A, B]
            // becomes [A, B, D, E].
            if (navParameters.HasFlag(NavParams.Clear) || oldViewControllers.IsNullOrEmpty())
            {
                _navContoller.SetViewControllers(newViewControllers.ToArray(), animated);
            }
            else
            {
                _navContoller.SetViewControllers(oldViewControllers.Concat(newViewControllers).ToArray(), animated);
            }
        }

        private UIViewController[] ReplaceAllAfter(UIViewController[] viewControllers,
            UIViewController backViewController, UIViewController newController)
        {
            // Example: [A, B, C, D] with back controller B at index 1 keeps two items, giving [A,
            // B, E]; a missing controller gives -1 and keeps none.
            var indexOfBackVC = viewControllers.IndexOf(backViewController);
            return viewControllers.CreateSubArray(0u, (uint)(indexOfBackVC + 1))
                .Append(newController)
                .ToArray();
        }

        public void Close(Action<IPageVMBundle> inflateBundle = null)
        {
            // Captured before dismissing so the callback uses the presenter as it was when Close
            // was called.
            var presenting = GetPresenter();

            (_navContoller ?? Controller).DismissViewController(true, () =>
            {
                if (presenting != null)
                {
                    var vm = presenting.GetViewModel();
                    if (vm != null)
                    {
                        // Unlike the other paths, a bundle is created and returned even when
                        // inflateBundle is null.
                        var bundle = PageHelper.CreateBundle();
                        inflateBundle?.Invoke(bundle);
                        vm.ReturnArguments(bundle);
                    }
                }
            });
        }

        private UIViewController GetPresenter()
        {
            // When the presenter is a navigation controller, its top page is the one whose view
            // model receives results.
            var presenting = (_navContoller ?? Controller).PresentingViewController;
            if (presenting is UINavigationController navigationController)
            {
                presenting = navigationController.ViewControllers.LastOrDefault();
            }

            return presenting;
        }

        private UIViewController ApplyStyle(UIViewController controller, TransitionStyle style,
            bool needsUnwrap = true)
        {
            // Every call in this class leaves needsUnwrap at its default of true.
            if (needsUnwrap)
            {
                controller = controller.UnwrapFromNavigationController();
            }

            if (style != null)
            {
                NavStylizationService.StylizeViewControllerAppearance(_navContoller, style, controller);
            }

            return controller;
        }

        /// <summary>
        /// Resolved through the service locator on each access.
        /// </summary>
        protected INavStylizationService NavStylizationService => Service<INavStylizationService>.GetInstance();
    }
}
