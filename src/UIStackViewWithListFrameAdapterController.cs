/*
 * Registers itself as the list model's stack view adapter so the list can request item views; each
 * created cell gets the stack view as its parent responder.
 */
using SolmeTix.Helpers;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	[RunsBeforeAll]
	internal class UIStackViewWithListFrameAdapterController : BindingController<UIStackView, IListFrame>, IListFrameToStackViewAdapter
	{
		protected override bool NeedUnbind => false;

		protected override void Bind()
		{
			Frame.ExtendBy<IListFrameToStackViewAdapter>(this);
		}

		UIView IListFrameToStackViewAdapter.CreateCellForType(string type)
		{
			var view = type.InstantiateItemCell();
			view.SetParentResponder(View);

			return view;
		}
	}
}
