/*
 * Hands the binding context model to the responder's linker on bind and takes it back on unbind;
 * responders without a linker are left alone.
 */
using SolmeTix.Helpers;
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	public class UIResponderBindingContextController : BindingController<UIResponder, IBindingContext>
	{
		private ViewFrameLinker _linker;

		protected override void Bind()
		{
			_linker = View.GetLinker();
			_linker?.BindContext(Frame);
		}

		protected override void Unbind()
		{
			_linker?.UnbindContext();
			base.Unbind();
		}
	}
}
