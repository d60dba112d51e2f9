/*
 * Holds UI actions until SetReady is called, then runs them in FIFO order. Enqueue runs
 * immediately once ready. Clear drops readiness and invokes each pending entry's cancellation
 * callback. The _draining flag stops re-entrant drains, so an action that enqueues another has it
 * run later in the same loop.
 */
using System;
using System.Collections.Generic;

namespace SolmeTix.Extended.iOS
{
    internal sealed class DeferredUiActions
    {
        private readonly Queue<(Action Action, Action Cancelled)> _pending = new Queue<(Action, Action)>();
        private bool _ready;
        private bool _draining;

        internal void Enqueue(Action action, Action cancelled = null)
        {
            _pending.Enqueue((action ?? throw new ArgumentNullException(nameof(action)), cancelled));
            Drain();
        }

        internal void SetReady()
        {
            _ready = true;
            Drain();
        }

        internal void Clear()
        {
            _ready = false;
            // The snapshot is taken first, so a callback that enqueues again lands in the
            // now-empty, unready queue.
            var cancelled = _pending.ToArray();
            _pending.Clear();
            foreach (var entry in cancelled) entry.Cancelled?.Invoke();
        }

        private void Drain()
        {
            if (!_ready || _draining) return;
            _draining = true;
            try { while (_ready && _pending.Count > 0) _pending.Dequeue().Action(); }
            finally { _draining = false; }
        }
    }
}
