/*
 * Gives a list model an IndependentCollectionViewSourceAdapter for its collection view unless the
 * view is tagged DisableDefaultAdapter, and declares no unbind step.
 */
using SolmeTix.Helpers;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	[RunsBeforeAll]
	public class UICollectionViewInjectAdapterController : BindingController<UICollectionView, IListFrame>
	{
		protected override bool CanBind => View.GetAssociatedObject<NSObject>("DisableDefaultAdapter") == null;

		protected override bool NeedUnbind => false;

		protected override void Bind()
		{
			Frame.WithAdapter((lf, v) => new IndependentCollectionViewSourceAdapter(lf, v));
		}
	}
}
