/*
 * Message payload pairing a text editor frame with the kind of editor action requested.
 */
namespace SolmeTix.Extended.iOS;

internal struct TextEditorActionRequestedMessage
{
    public ITextEditorFrame Frame;
    public EditorRequestType RequestType;
}
