/*
 * Attaches an application-level extension to a BindableApplication. Its frame is passed on as an
 * ApplicationVM, or as null when the frame is not one.
 */
using SolmeTix;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    [RunsBeforeAll]
    public class ApplicationExtendController<T, B> : ExtendController<BindableApplication, T, B>
        where T : class
        where B : T, IApplicationExtention, new()
    {
        public ApplicationExtendController(bool isLazy = false) : base(isLazy)
        {
        }

        protected override void OnExtended()
        {
            Extention.OnExtended(View, Frame as ApplicationVM);
        }
    }
}
