/*
 * Republishes each action request from a text editor model as a TextEditorActionRequestedMessage
 * carrying the editor and the request type, subscribing on bind and unsubscribing on unbind.
 */
using SolmeTix.Frames.Attributes;
using SolmeTix.Helpers;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	class TextEditorReturnKeyController : FrameController<ITextEditorFrame>
	{
		protected override void Bind()
		{
			Frame.ActionRequested += OnActionRequested;
		}

		private void OnActionRequested(EditorRequestType requestType)
		{
			Publish(new TextEditorActionRequestedMessage
			{
				Frame = Frame,
				RequestType = requestType
			});
		}

		protected override void Unbind()
		{
			Frame.ActionRequested -= OnActionRequested;
			base.Unbind();
		}
	}
}
