/*
 * Ties one connected window scene to the application and queues alert requests, presenting each
 * only when the scene is connected and foreground active, no pump is running and no dismissal is
 * animating. Attach stores the context on the application and refuses a second one. SetReady
 * routes incoming UI work into the application's action queue and starts pumping. Appearance hooks
 * record which controllers in this window are on screen, so Pump presents onto a settled topmost
 * controller. Finished dismisses a presented alert before finishing it, and Disconnect tears down
 * queues, hooks, view bindings and the application's references.
 */
using SolmeTix.Extended.Core;
using SolmeTix.iOS;
using Foundation;
using System;
using System.Collections.Generic;
using UIKit;

namespace SolmeTix.Extended.iOS;

internal sealed class SceneContext
{
    private readonly DialogQueue<AlertRequest> _dialogs = new();
    private readonly BindableApplication _application;
    /// <summary>
    /// Handles of controllers in this window that have appeared and not yet begun disappearing.
    /// </summary>
    private readonly HashSet<nint> _appeared = [];
    private bool _connected = true;
    /// <summary>
    /// Guards against nested Pump calls made while StartAvailable is still running.
    /// </summary>
    private bool _pumping;
    /// <summary>
    /// Count of animated alert dismissals in flight; Pump waits until it is back to zero.
    /// </summary>
    private int _dismissing;

    private SceneContext(BindableApplication app, UIWindowScene scene, UIWindow window,
        UISceneConnectionOptions options)
    {
        _application = app;
        Scene = scene;
        Window = window;
        ConnectionOptions = options;
        // Active only when the scene is already foreground active at attach time.
        IsActive = scene.ActivationState == UISceneActivationState.ForegroundActive;
        UIViewControllerOverrides.OnViewDidAppear += OnAppeared;
        UIViewControllerOverrides.OnViewWillDisappear += OnDisappearing;
    }

    internal UIWindowScene Scene { get; }
    internal UIWindow Window { get; }
    internal UISceneConnectionOptions ConnectionOptions { get; }
    internal bool IsActive { get; private set; }
    internal event Action? LifecycleChanged;

    internal static SceneContext Attach(
        BindableApplication app, UIWindowScene scene, UIWindow window,
        UISceneConnectionOptions options)
    {
        // The application holds at most one context at a time; Disconnect clears it.
        if (app.SceneContext != null)
            throw new InvalidOperationException("Only one SolmeTix UI scene can be connected.");
        return app.SceneContext = new SceneContext(app, scene, window, options);
    }

    internal void SetReady()
    {
        // The dispatcher is installed before the queue is marked ready, then Pump presents
        // anything queued earlier.
        IOSIncomingEvents.SetUiDispatcher(action => _application.UiActions.Enqueue(action));
        _application.UiActions.SetReady();
        Pump();
    }

    internal void StateChanged(bool? active = null)
    {
        // An explicit value wins; otherwise activity is read again from the scene's current state.
        IsActive = active ?? Scene.ActivationState == UISceneActivationState.ForegroundActive;
        LifecycleChanged?.Invoke();
        Pump();
    }

    private void OnAppeared(UIViewController controller)
    {
        // Appearances in other windows are ignored because this context owns only its own window.
        if (IOSWindowResolver.GetWindow(controller) != Window)
            return;
        _appeared.Add(controller.Handle);
        LifecycleChanged?.Invoke();
        Pump();
    }

    private void OnDisappearing(UIViewController controller)
        => _appeared.Remove(controller.Handle);

    internal void Enqueue(AlertRequest request)
    {
        _dialogs.Enqueue(request);
        Pump();
    }

    internal void CancelOwner(object? owner)
    {
        _dialogs.RemoveWhere(r => r.Owner == owner, r => r.Close());
        Pump();
    }

    internal void Pump()
    {
        if (!_connected || !IsActive || _pumping || _dismissing != 0)
            return;
        _pumping = true;
        try
        {
            // Returning false leaves the request queued for a later pump.
            _dialogs.StartAvailable(request =>
            {
                // A request completed before presentation is finished and released without showing
                // any UI.
                if (request.IsCompleted)
                {
                    _dialogs.Finish(request);
                    request.Release();
                    return true;
                }

                var window = request.Controller == null
                    ? Window
                    : IOSWindowResolver.GetWindow(request.Controller);
                // The owner controller is not in a window yet, so the request waits.
                if (window == null)
                    return false;
                if (window != Window)
                    throw new InvalidOperationException("The dialog owner belongs to another scene.");
                var top = window.TopmostViewController();
                // Only a controller that has appeared, is not being presented or dismissed, has no
                // transition running and is not itself an alert is used.
                if (top == null || !_appeared.Contains(top.Handle) ||
                    top.IsBeingDismissed || top.IsBeingPresented ||
                    top.GetTransitionCoordinator() != null ||
                    top is UIAlertController)
                    return false;
                request.Present(top);
                return true;
            });
        }
        finally
        {
            _pumping = false;
        }
    }

    internal void Finished(AlertRequest request)
    {
        // The Ending flag makes repeated calls for the same request do nothing.
        if (request.Ending)
            return;
        request.Ending = true;
        var alert = request.Alert;
        // After disconnect no pump will follow, so the alert is dropped without animation and
        // finished at once.
        if (!_connected)
        {
            alert?.DismissViewController(false, null);
            _dialogs.Finish(request);
            request.Release();
            return;
        }

        if (alert?.PresentingViewController != null)
        {
            // Incremented before dismissal and decremented in the completion, which then finishes
            // the request and pumps the next one.
            _dismissing++;
            alert.DismissViewController(true, () =>
            {
                _dismissing--;
                _dialogs.Finish(request);
                request.Release();
                Pump();
            });
            return;
        }

        // The alert was never presented, so the request is only removed from the queue, with no
        // close callback.
        _dialogs.RemoveWhere(r => r == request, _ => { });
        request.Release();
        Pump();
    }

    internal void Disconnect()
    {
        if (!_connected)
            return;
        _connected = false;
        IsActive = false;
        LifecycleChanged?.Invoke();
        _dialogs.Clear(r =>
        {
            r.Close();
            r.Alert?.DismissViewController(false, null);
            r.Release();
        });
        _application.UiActions.Clear();
        IOSIncomingEvents.ClearUiDispatcher();
        UIViewControllerOverrides.OnViewDidAppear -= OnAppeared;
        UIViewControllerOverrides.OnViewWillDisappear -= OnDisappearing;
        UnbindTree(Window.RootViewController, []);
        _appeared.Clear();
        // Dropping subscribers keeps listeners from outliving the disconnected scene.
        LifecycleChanged = null;
        _application.CurrentPageVM = null;
        _application.SceneContext = null;
    }

    private static void UnbindTree(UIViewController? controller, HashSet<nint> visited)
    {
        // The visited set stops a controller reached through both presented and child links from
        // being unbound twice.
        if (controller == null || !visited.Add(controller.Handle))
            return;
        // Presented and child controllers are unbound before their parent.
        UnbindTree(controller.PresentedViewController, visited);
        foreach (var child in controller.ChildViewControllers)
            UnbindTree(child, visited);
        if (controller is BaseRootController root)
            root.DisconnectScene();
        // A loaded view has its frame and views unbound; an unloaded one only loses an existing
        // binding.
        if (controller.IsViewLoaded)
            controller.UnbindFrameAndViews(true);
        else if (FrameBinder.IsViewBinded(controller))
            FrameBinder.Unbind(controller);
    }
}
