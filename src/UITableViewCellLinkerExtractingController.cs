/*
 * Stores bindings extracted from a table cell's layout as the cell's "AttachedLinker" object. It
 * does this only when the cell has no linker yet, and never unbinds.
 */
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [RunsBeforeAll]
    public class UITableViewCellLinkerExtractingController : BindingController<UITableViewCell, object>
    {
        protected override bool CanBind => base.View.GetLinker() == null;

        protected override bool NeedUnbind => false;

        protected override void Bind()
        {
            base.View.SetAssociatedObject("AttachedLinker", LayoutAttributesHelper.ExtractBindings(base.View, null));
        }
    }
}
