/*
 * Two collaborating types drive a single UIKit alert. AlertRequest<T> keeps the alert's texts and
 * its notification, builds and presents a UIAlertController, and turns each button tap into a
 * button index on the notification. When the notification yields a result, it logs analytics on
 * the main thread and then reports itself finished to its scene context. NotificationCompletion<T>
 * is a one-shot completer: the first TryComplete or TryClose wins, converts the index or returns
 * the close result, runs the stored callback and then sets the task result.
 */
using System.Threading.Tasks;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    sealed class AlertRequest<T> : AlertRequest
    {
        NotificationShell<T> _notification;
        object _model;
        string _message, _title, _cancel, _accept;
        SceneContext _context;

        internal AlertRequest(SceneContext context, object owner, UIViewController controller, object model,
            NotificationShell<T> notification, string message, string title, string cancel, string accept)
        {
            // The result callback below captures the constructor parameters, not the fields, so
            // nulling the fields in Release does not affect it.
            _context = context;
            Owner = owner; Controller = controller; _model = model; _notification = notification;
            _message = message; _title = title; _cancel = cancel; _accept = accept;
            // The callback may arrive on any thread and is moved to the main thread. An analytics
            // failure is logged and swallowed, and the finally block still calls Finished, so the
            // scene context is always told the request ended.
            notification.Configure(result => OnMain(() =>
            {
                try { Analytics.LogDialogResult(result, model, message, title); }
                catch (System.Exception exception) { Log.Message("Dialog analytics failed: " + exception.Message); }
                finally { context?.Finished(this); }
            }));
            // Closing through the notification goes to this request's Close, which does nothing
            // once Release has cleared the notification.
            notification.CloseDelegate = Close;
        }
        /// <summary>
        /// A released request counts as completed.
        /// </summary>
        internal override bool IsCompleted => _notification == null || _notification.IsCompleted;
        static void OnMain(System.Action action)
        {
            if (Foundation.NSThread.IsMain) action();
            else UIKit.UIApplication.SharedApplication.BeginInvokeOnMainThread(action);
        }
        internal override void Present(UIViewController presenter)
        {
            Alert = UIAlertController.Create(_title, _message, UIAlertControllerStyle.Alert);
            // Indices depend on whether a cancel button exists: with one, cancel is 0 and accept
            // is 1; without one, accept is 0. For example, in AskUser, accept gives 1 and maps to
            // Confirmed.
            if (_cancel != null)
                Alert.AddAction(UIAlertAction.Create(_cancel, UIAlertActionStyle.Cancel, _ => _notification?.Complete(0)));
            Alert.AddAction(UIAlertAction.Create(_accept, UIAlertActionStyle.Default,
                _ => _notification?.Complete(_cancel != null ? 1 : 0)));
            presenter.PresentViewController(Alert, true, null);
        }
        internal override void Close() { _notification?.Close(); }
        internal override void Release()
        {
            // The base call disposes the alert and clears the owner and controller, and then the
            // notification, model and texts are dropped.
            base.Release();
            _notification = null; _model = null; _context = null;
            _message = _title = _cancel = _accept = null;
        }
    }

    sealed class NotificationCompletion<T>
    {
        T _closeResult;
        System.Func<nint, T> _convert;
        readonly object _gate = new();
        readonly TaskCompletionSource<T> _awaiter;
        /// <summary>
        /// 0 while open and 1 once finished; it is set only through Interlocked so that exactly one
        /// finisher gets through.
        /// </summary>
        int _finished;
        System.Action<T> _completed;

        internal bool IsFinished => System.Threading.Volatile.Read(ref _finished) != 0;

        internal bool TryConfigure(System.Action<T> callback)
        {
            lock (_gate)
            {
                // Once the completer has finished, a new callback is refused, because it would
                // never be invoked.
                if (IsFinished) return false;
                _completed = callback;
                return true;
            }
        }

        internal NotificationCompletion(
            T closeResult,
            System.Func<nint, T> convert,
            TaskCompletionSource<T> awaiter)
        {
            _closeResult = closeResult;
            _convert = convert ?? throw new System.ArgumentNullException(nameof(convert));
            _awaiter = awaiter ?? throw new System.ArgumentNullException(nameof(awaiter));
        }

        internal System.Action<T> Completed
        {
            get { lock (_gate) return _completed; }
            // The setter ignores TryConfigure's result, so a callback assigned after finishing is
            // silently dropped.
            set { TryConfigure(value); }
        }

        internal bool TryComplete(nint buttonIndex) => Finish(() => _convert(buttonIndex));
        internal bool TryClose() => Finish(() => _closeResult);

        bool Finish(System.Func<T> result)
        {
            // Only the first caller moves 0 to 1; every later TryComplete or TryClose returns
            // false and has no effect.
            if (System.Threading.Interlocked.CompareExchange(ref _finished, 1, 0) != 0) return false;
            System.Action<T> completed;
            // Because _finished is already 1, a concurrent TryConfigure inside the lock will
            // refuse, so the callback taken here is the final one.
            lock (_gate) { completed = _completed; _completed = null; }

            T value;
            // If the conversion throws, the awaiter faults, the exception is rethrown and the
            // callback is skipped; the finally block drops the converter and the close result
            // either way.
            try { value = result(); }
            catch (System.Exception exception) { _awaiter.TrySetException(exception); throw; }
            finally { _convert = null; _closeResult = default; }
            // The awaiter gets its result even if the callback throws, and the callback's
            // exception then propagates to the caller.
            try { completed?.Invoke(value); }
            finally { _awaiter.TrySetResult(value); }
            return true;
        }
    }
}
