/*
 * Shows question, error, warning and quick notifications as UIKit alerts. Each call returns its
 * notification at once and hands the rest to the main thread. There, the notification is closed if
 * the extension was cleaned up or the application cannot show UI; otherwise the code waits for the
 * window, then puts an AlertRequest on the application's scene context. Close actions for
 * notifications still waiting on the window are kept in _pending, and CleanUp runs them and
 * cancels this extension's queued alerts.
 */
using System;
using System.Collections.Generic;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Shows simple interaction notifications as UIKit alerts.
    /// </summary>
    public class SimpleInteractionsExtention : iOSExtention, ISimpleInteractions, IApplicationExtention, IExtention
    {
        object _model;
        /// <summary>
        /// Close actions of notifications waiting on window readiness; it is read and written only
        /// on the main thread.
        /// </summary>
        readonly List<Action> _pending = new();
        bool _cleaned;
        public override void OnExtended(UIViewController view, IExtendableVM viewModel)
        {
            base.OnExtended(view, viewModel);
            _model = viewModel;
        }

        public void OnExtended(BindableApplication view, ApplicationVM viewModel)
        {
            _model = viewModel;
        }

        public INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null)
        {
            // Closing yields Canceled. A cancel button is always shown, so the cancel tap (index
            // 0) gives Rejected and the accept tap (index 1) gives Confirmed.
            return Enqueue<NotificationResult>(new(
                NotificationResult.Canceled,
                index => index == 1 ? NotificationResult.Confirmed : NotificationResult.Rejected),
                message, title, cancelButtonTitle, acceptButtonTitle, true);
        }

        public INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null)
        {
            // Any button tap yields true, while closing without a tap yields null.
            return Enqueue<bool?>(new(null, _ => true), message, title, null, acceptButtonTitle, false);
        }

        public INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null)
        {
            return ShowError(message, title, acceptButtonTitle);
        }

        public INotification<TaskExtensionMethods.Void> ShowFastNotification(string message, string title = null)
        {
            // No accept title is passed, so Enqueue falls back to the localized "OK" button.
            return Enqueue<TaskExtensionMethods.Void>(new(default, _ => default), message, title, null, null, false);
        }

        static void OnMain(Action action)
        {
            if (NSThread.IsMain) action();
            else UIApplication.SharedApplication.BeginInvokeOnMainThread(action);
        }

        INotification<T> Enqueue<T>(
            NotificationShell<T> notification,
            string message,
            string title,
            string cancel,
            string accept,
            bool question)
        {
            // Analytics are attached before dispatch, so they are set even when the notification
            // is closed without ever being shown.
            ConfigurePendingAnalytics(notification, _model, message, title);
            OnMain(() =>
            {
                if (_cleaned)
                {
                    notification.Close();
                    return;
                }
                if (UIApplication.SharedApplication is not BindableApplication app ||
                    !app.CanRequestUi)
                {
                    notification.Close();
                    return;
                }
                // The same delegate instance is stored and later removed, so List.Remove finds it.
                Action close = notification.Close;
                _pending.Add(close);
                app.WhenWindowReady(() =>
                {
                    _pending.Remove(close);
                    // Cleanup or completion may happen while the code waits on the window, so both
                    // are checked again here.
                    if (_cleaned || notification.Awaiter.Task.IsCompleted)
                        notification.Close();
                    else
                        app.SceneContext.Enqueue(new AlertRequest<T>(
                        app.SceneContext,
                        this,
                        ViewController,
                        _model,
                        notification,
                        message,
                        title,
                        question ? cancel ?? NSBundle.MainBundle.GetLocalizedString("Cancel", "Cancel") : null,
                        accept ?? NSBundle.MainBundle.GetLocalizedString("OK", "OK")));
                }, () =>
                {
                    // The second callback is the path where the window never becomes ready, and
                    // the notification is closed there.
                    _pending.Remove(close);
                    notification.Close();
                });
            });
            return notification;
        }

        static void ConfigurePendingAnalytics<T>(
            NotificationShell<T> notification,
            object model,
            string message,
            string title)
        {
            notification.Configure(result => OnMain(() =>
            {
                try { Analytics.LogDialogResult(result, model, message, title); }
                catch (Exception exception) { Log.Message("Dialog analytics failed: " + exception.Message); }
            }));
        }

        public override void CleanUp()
        {
            // The flag is set at once so that dispatches still in flight close their notifications
            // instead of queuing them.
            _cleaned = true;
            OnMain(() =>
            {
                // A snapshot is iterated, and the list is cleared afterwards.
                foreach (var cancel in _pending.ToArray()) cancel();
                _pending.Clear();
                (UIApplication.SharedApplication as BindableApplication)?.SceneContext?.CancelOwner(this);
            });
            // The model and base state are cleared right away, while the main-thread work above
            // may still be pending.
            _model = null;
            base.CleanUp();
        }
    }
}
