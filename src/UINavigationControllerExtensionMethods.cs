/*
 * Adds push and pop variants to UINavigationController that take a completion callback. With a
 * null completion, the plain UIKit call runs. When animated, the completion waits for the
 * transition coordinator to finish the transition. When not animated, it runs straight after the
 * call returns. GlobalNavigationManager uses these so that bundles reach view models only after
 * the stack has changed.
 */
using System;
using ObjCRuntime;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [Category(typeof(UINavigationController))]
    public static class UINavigationControllerExtensionMethods
    {
        /// <summary>
        /// The transition must already be started, because the coordinator is fetched here. If no
        /// coordinator exists because no transition is under way, the completion runs at once
        /// instead of being lost.
        /// </summary>
        public static void DoAfterAnimationTransition(this UINavigationController navController, Action completion)
        {
            var coordinator = navController.GetTransitionCoordinator();
            if (coordinator != null)
            {
                // The alongside-animation block does nothing; only the completion block, which
                // fires when the transition ends, does any work.
                coordinator.AnimateAlongsideTransition ((context) => { Empty (context); }, (context) => completion());
            }
            else
            {
                completion();
            }
        }

        static void Empty(IUIViewControllerTransitionCoordinatorContext context) { }

        public static void PushViewController(this UINavigationController navController, UIViewController controller, bool animated, Action completion)
        {
            if (completion == null) {
                navController.PushViewController (controller, animated);
            } else {
                if (animated) {
                    navController.PushViewController (controller, animated: true);
                    // The push is issued first so that a transition coordinator exists by the time
                    // DoAfterAnimationTransition asks for one.
                    DoAfterAnimationTransition (navController, completion);

                } else {
                    navController.PushViewController (controller, animated: false);
                    completion ();
                }
            }
        }

        /// <summary>
        /// Works the same way as the push variant: plain call without a completion, deferred
        /// completion when animated, and immediate completion otherwise.
        /// </summary>
        public static void PopToRootViewController(this UINavigationController controller, bool animated, Action completion)
        {
            if (completion == null) {
                controller.PopToRootViewController (animated);
            } else {
                if (animated) {
                    controller.PopToRootViewController (animated: true);
                    DoAfterAnimationTransition (controller, completion);
                } else {
                    controller.PopToRootViewController (animated: false);
                    completion ();
                }
            }
        }

        /// <summary>
        /// Works the same way as the push variant for a single pop.
        /// </summary>
        public static void PopViewController(this UINavigationController controller, bool animated, Action completion)
        {
            if (completion == null) {
                controller.PopViewController (animated);
            } else {
                if (animated) {
                    controller.PopViewController (animated: true);
                    DoAfterAnimationTransition (controller, completion);
                } else {
                    controller.PopViewController (animated: false);
                    completion ();
                }
            }
        }

        /// <summary>
        /// Works the same way as the push variant, popping back until the given controller is on
        /// top.
        /// </summary>
        public static void PopToViewController(this UINavigationController navController, UIViewController controller, bool animated, Action completion)
        {
            if (completion == null) {
                navController.PopToViewController (controller, animated);
            } else {
                if (animated) {
                    navController.PopToViewController (controller, true);
                    DoAfterAnimationTransition (navController, completion);
                } else {
                    navController.PopToViewController (controller, false);
                    completion ();
                }
            }
        }
    }
}
