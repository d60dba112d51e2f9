/*
 * Base type for queued alert requests: it holds the owner, the hosting controller and the created
 * alert, and declares presentation, closing and completion members.
 */
using UIKit;

namespace SolmeTix.Extended.iOS
{
    abstract class AlertRequest
    {
        internal object Owner;
        internal UIViewController Controller;
        internal UIAlertController Alert;
        internal bool Ending;
        internal abstract bool IsCompleted { get; }
        internal abstract void Present(UIViewController presenter);
        internal abstract void Close();
        internal virtual void Release()
        {
            // Subclasses call this first, then clear their own references.
            Alert?.Dispose(); Alert = null; Owner = null; Controller = null;
        }
    }
}
