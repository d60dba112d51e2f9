/*
 * Gives each bound table view's list frame an IndependentTableViewSourceAdapter, unless the view
 * carries a "DisableDefaultAdapter" associated object. The adapter is never removed.
 */
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [RunsBeforeAll]
    public class UITableViewInjectAdapterController : BindingController<UITableView, IListFrame>
    {
        protected override bool CanBind => base.View.GetAssociatedObject<NSObject>("DisableDefaultAdapter") == null;

        protected override bool NeedUnbind => false;

        protected override void Bind()
        {
            base.Frame.WithAdapter((lf, v) => new IndependentTableViewSourceAdapter(lf, v));
        }
    }
}
