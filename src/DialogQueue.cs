/*
 * A FIFO queue that lets at most one item be active at a time.
 */
using System;
using System.Collections.Generic;

namespace SolmeTix.Extended.iOS
{
    sealed class DialogQueue<T> where T : class
    {
        readonly List<T> _pending = new();
        T _active;
        internal void StartAvailable(Func<T, bool> present)
        {
            // After one successful start the active slot is taken, so the loop stops, unless
            // present finished that item synchronously.
            while (TryStartNext(present)) { }
        }

        internal void Enqueue(T request)
        {
            _pending.Add(request ?? throw new ArgumentNullException(nameof(request)));
        }

        internal bool TryStartNext(Func<T, bool> present)
        {
            if (_active != null || _pending.Count == 0) return false;
            var next = _pending[0];
            _pending.RemoveAt(0);
            _active = next;
            // If presenting fails and the item is still active, it goes back to the head so its
            // order is kept; if present already finished or replaced it, the item is not requeued.
            if (!present(next))
            {
                if (_active == next)
                {
                    _active = null;
                    _pending.Insert(0, next);
                }
                return false;
            }
            return true;
        }

        internal void Finish(T request)
        {
            if (_active == request) _active = null;
        }

        internal void RemoveWhere(Func<T, bool> predicate, Action<T> cancel)
        {
            // Matches are first removed from the queue and only then cancelled, so the cancel
            // callbacks see the queue already updated.
            var removed = new List<T>();
            if (_active != null && predicate(_active)) { removed.Add(_active); _active = null; }
            // The index advances only when nothing was removed at i, because RemoveAt shifts the
            // next item into i.
            for (var i = 0; i < _pending.Count;)
            {
                if (predicate(_pending[i])) { removed.Add(_pending[i]); _pending.RemoveAt(i); }
                else i++;
            }
            foreach (var item in removed) cancel(item);
        }

        internal void Clear(Action<T> cancel) => RemoveWhere(_ => true, cancel);
    }
}
