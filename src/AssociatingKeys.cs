/*
 * Holds string keys for values attached to and read from objects. Each key equals its own constant
 * name through nameof, so renaming a constant changes its key and values stored under the old name
 * are no longer found.
 */
namespace SolmeTix.Extended.iOS
{
    public static class AssociatingKeys
    {
        public const string VMType = nameof(VMType);
        public const string ViewModel = nameof(ViewModel);
        public const string BindFrame = nameof(BindFrame);
        public const string InjectRefreshable = nameof(InjectRefreshable);
        public const string AttachedLinker = nameof(AttachedLinker);
        public const string Controller = nameof(Controller);
        public const string ParentResponder = nameof(ParentResponder);
        public const string Bundle = nameof(Bundle);
        public const string NavBarType = nameof(NavBarType);
        public const string ShouldAnimateFrameOnKeyboard = nameof(ShouldAnimateFrameOnKeyboard);
        public const string KeyboardHandlingDisabled = nameof(KeyboardHandlingDisabled);
        public const string RootScroll = nameof(RootScroll);
        /// <summary>
        /// The popover presentation reads this as an NSValue of edge insets and uses zero margins
        /// when nothing is stored.
        /// </summary>
        public const string PopoverInsets = nameof(PopoverInsets);
        /// <summary>
        /// This is read after a popover is presented, as an NSNumber corner radius, and no rounding
        /// happens when it is absent.
        /// </summary>
        public const string PopoverRadius = nameof(PopoverRadius);
        public const string HeaderReferenceHeight = nameof(HeaderReferenceHeight);
        public const string FooterReferenceHeight = nameof(FooterReferenceHeight);
        /// <summary>
        /// The keys below are internal, so only this assembly can use them.
        /// </summary>
        internal const string InternalLoadAction = nameof(InternalLoadAction);
        internal const string InternalAppearAction = nameof(InternalAppearAction);
        internal const string DisableTitleBinding = nameof(DisableTitleBinding);
        internal const string DisableDefaultAdapter = nameof(DisableDefaultAdapter);

    }
}
