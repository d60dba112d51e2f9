/*
 * Stores the layout bindings extracted from a collection reusable view as its AttachedLinker when
 * the view has no linker yet, and declares no unbind step.
 */
using SolmeTix.Helpers;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	[RunsBeforeAll]
    public class UICollectionViewCellLinkerExtractingController : BindingController<UICollectionReusableView, object>
    {
		protected override bool CanBind => View.GetLinker() == null;

		protected override bool NeedUnbind => false;

		protected override void Bind()
		{
			View.SetAssociatedObject("AttachedLinker", LayoutAttributesHelper.ExtractBindings(View));
        }
    }
}
