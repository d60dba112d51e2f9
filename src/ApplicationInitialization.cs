/*
 * Tracks a one-time initialization as None, then Running, then Completed or Failed. Run executes
 * the delegate only from None. A call after completion does nothing. A call while running,
 * including a re-entrant one, or after a failure throws with the stored failure as the inner
 * exception. CanRequestUi is true while running.
 */
using System;

namespace SolmeTix.Extended.iOS
{
    internal sealed class ApplicationInitialization
    {
        private const int None = 0;
        private const int Running = 1;
        private const int Completed = 2;
        private const int Failed = 3;

        private int _state = None;
        private Exception _failure;

        internal bool IsInitialized => _state == Completed;
        internal bool CanRequestUi => _state == Running || _state == Completed;

        internal void Run(Action initialize)
        {
            if (_state == Completed) return;
            if (_state != None) throw new InvalidOperationException("SolmeTix initialization is already running or failed.", _failure);
            _state = Running;
            try
            {
                initialize();
                _state = Completed;
            }
            catch (Exception e)
            {
                _failure = e;
                _state = Failed;
                throw;
            }
        }
    }
}
