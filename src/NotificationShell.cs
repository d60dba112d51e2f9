/*
 * Bridges a UIAlertView's dismissal to a task-based result. A NotificationCompletion is built from
 * a close result, a button-index converter and the Awaiter source, and this class guards the close
 * action and the completion handler with one lock. Close runs the stored close action only when
 * the completion's TryClose succeeds. Dismissed, called by the alert, installs an
 * analytics-logging handler if none was configured and then completes with the tapped button
 * index. Callers await WaitForResult.
 */
using System;
using Foundation;
using UIKit;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    public class NotificationShell<T> : NSObject, IUIAlertViewDelegate, INotification<T>
    {
        private readonly NotificationCompletion<T> _completion;
        private bool _configured;
        private Action _closeDelegate;
        private readonly object _gate = new object();

        /// <summary>
        /// Continuations on WaitForResult's task run asynchronously instead of inline on the thread
        /// that sets the result.
        /// </summary>
        public readonly TaskCompletionSource<T> Awaiter =
            new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public NotificationShell(T closeResult, Func<nint, T> buttonIndexConvert)
        {
            _completion = new NotificationCompletion<T>(closeResult, buttonIndexConvert, Awaiter);
            // The default handler only clears the close action; Configure can later install one
            // that also reports the result.
            _completion.Completed = result => CompleteCallback(null, result);
        }

        public Action CloseDelegate
        {
            get
            {
                lock (_gate)
                {
                    return _closeDelegate;
                }
            }
            set
            {
                lock (_gate)
                {
                    // After completion, new values are ignored, so a late assignment cannot leave
                    // a stale close action behind.
                    if (!IsCompleted)
                    {
                        _closeDelegate = value;
                    }
                }
            }
        }

        public void Close()
        {
            Action act;

            lock (_gate)
            {
                // Read before TryClose because completion runs CompleteCallback, which clears
                // _closeDelegate.
                act = CloseDelegate;
            }

            if (_completion.TryClose() && act != null)
            {
                act.Invoke();
            }
        }

        internal bool IsCompleted => _completion.IsFinished;

        internal bool Configure(Action<T> completed)
        {
            lock (_gate)
            {
                if (!_completion.TryConfigure((result) => CompleteCallback(completed, result)))
                {
                    return false;
                }

                _configured = true;

                return true;
            }
        }

        private void CompleteCallback(Action<T> handler, T result)
        {
            lock (_gate)
            {
                // Cleared under the lock, while the handler itself runs outside it.
                _closeDelegate = null;
            }

            handler?.Invoke(result);
        }

        internal void Complete(nint index)
        {
            _completion.TryComplete(index);
        }

        public Task<T> WaitForResult()
        {
            return Awaiter.Task;
        }

        [Export("alertView:didDismissWithButtonIndex:")]
        public void Dismissed(UIAlertView alertView, nint buttonIndex)
        {
            // Logging is attached only when nothing called Configure first and the result is not
            // yet settled.
            if (!_configured && !IsCompleted)
            {
                Configure((result) =>
                {
                    // The window and topmost controller may be absent; the ?. chain then passes a
                    // null view model to the log.
                    var vm = alertView.Window?.TopmostViewController()?.GetViewModel();
                    Analytics.LogDialogResult(result, vm, alertView.Message, alertView.Title);
                });
            }

            Complete(buttonIndex);
        }
    }
}
