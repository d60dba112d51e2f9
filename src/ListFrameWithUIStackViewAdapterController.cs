/*
 * Registers this controller as the stack view's list frame extension, so the frame can ask it for
 * item cells by type name.
 */
namespace SolmeTix.Extended.iOS
{
	[RunsBeforeAll]
	class ListFrameWithUIStackViewAdapterController  : BindingController<UIKit.UIStackView, IListFrame>, IListFrameToStackViewAdapter
	{
		protected override void Bind()
		{
            this.Frame.ExtendBy<IListFrameToStackViewAdapter>(this);
		}

		/// <summary>
		/// Cell creation is handed off to the page helper, keyed only by the type string the frame
		/// supplies.
		/// </summary>
		UIKit.UIView IListFrameToStackViewAdapter.CreateCellForType(string type)
		{
            return iOSPageHelper.InstantiateItemCell(type);
		}
	}
}
