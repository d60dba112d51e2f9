/*
 * Feeds a collection view from an IListFrame and binds each section's supplementary view to that
 * section's category. The constructor copies optional header and footer heights stored on the
 * collection view into a flow layout. Each supplementary view is chosen by its category's style
 * and gets a binding linker that is built once and kept on the view. It is then bound either to
 * raw Category and Style values or to the category model.
 */
using SolmeTix.Extended.Core;
using CoreGraphics;
using Foundation;
using UIKit;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    public class IndependentCollectionViewSourceAdapter : UICollectionViewSourceAdapter
    {
        readonly IListFrame _frame;

        private static IViewFactory ViewFactory => Service<IViewFactory>.GetInstance();

        public IndependentCollectionViewSourceAdapter(IListFrame frame, UICollectionView collectionView) : base(frame, collectionView)
        {
            _frame = frame;

            // Only flow layouts are changed. A height that was never stored leaves that reference
            // size as it was, and the width is taken from the collection view at construction
            // time.
            if (collectionView.CollectionViewLayout is UICollectionViewFlowLayout layout)
            {
                float? headerHeight = collectionView.GetAssociatedObject<NSNumber>("HeaderReferenceHeight")?.FloatValue;
                if (headerHeight != null)
                {
                    layout.HeaderReferenceSize = new CGSize(collectionView.Frame.Width, headerHeight.Value);
                }
                float? footerHeight = collectionView.GetAssociatedObject<NSNumber>("FooterReferenceHeight")?.FloatValue;
                if (footerHeight != null)
                {
                    layout.FooterReferenceSize = new CGSize(collectionView.Frame.Width, footerHeight.Value);
                }
            }
        }

        protected override void BeforeCellBind(UICollectionView collectionView, UICollectionViewCell cell, NSIndexPath indexPath)
        {
            // The parent responder is set before base.BeforeCellBind, so it is already in place
            // while the base binding runs.
            cell.SetParentResponder(collectionView);
            base.BeforeCellBind(collectionView, cell, indexPath);
        }

        public override UICollectionReusableView? GetViewForSupplementaryElement(UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath)
        {
            string? sectionCategory = GetSectionCategory(indexPath.Section);
            // Sections with a null or empty category get no supplementary view.
            if (sectionCategory.IsNullOrEmpty())
            {
                return null;
            }

            string sectionStyle = _frame.GetCategoryStyle(sectionCategory);
            // The category's style doubles as the reuse identifier, so each style needs a
            // supplementary view registered under it.
            UICollectionReusableView cell = collectionView.DequeueReusableSupplementaryView(elementKind, sectionStyle, indexPath);

            var linker = cell.GetLinker();
            // The linker is built only the first time a view is seen; reused views keep the one
            // stored under AttachedLinker.
            if (linker == null)
            {
                linker = LayoutAttributesHelper.ExtractBindings(cell);
                cell.SetAssociatedObject("AttachedLinker", linker);
            }

            object? cellModel = _frame.GetCategoryModel(sectionCategory);
            cell.SetParentResponder(collectionView);
            // A null or string model binds plain Category and Style values, and an existing raw
            // context on the view is updated and rebound instead of replaced.
            if (cellModel == null || cellModel is string)
            {
                if (linker.Context is RawBindingContext context)
                {
                    context.Values["Category"] = sectionCategory;
                    context.Values["Style"] = sectionStyle;
                    linker.RebindCurrentContext();
                }
                else
                {
                    linker.BindContext(new RawBindingContext
                    {
                        Values =
                        {
                            ["Category"] = sectionCategory,
                            ["Style"] = sectionStyle
                        }
                    });
                }
            }
            else
            {
                // The old model is unbound before the new extra parameters are set and the new
                // model is bound.
                FrameBinder.Unbind(cell);
                linker.ExtraParameters["Category"] = sectionCategory;
                linker.ExtraParameters["Style"] = sectionStyle;
                FrameBinder.Bind(cell, cellModel);
            }
            return cell;
        }
    }
}
