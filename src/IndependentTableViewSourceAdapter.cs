/*
 * Feeds a table view from an IListFrame and builds section headers and footers through
 * iOSPageHelper. Headers and footers are bound the same way. A null or string category model binds
 * raw Category and Style values, and any other model is bound directly with those two as extra
 * parameters.
 */
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    public class IndependentTableViewSourceAdapter : UITableViewSourceAdapter
    {
        readonly IListFrame _frame;

        public IndependentTableViewSourceAdapter(IListFrame frame, UITableView tableView) : base(frame, tableView)
        {
            _frame = frame;
        }

        protected override void BeforeCellBind(UITableView tableView, UITableViewCell cell, NSIndexPath indexPath)
        {
            // The parent responder is set before the base binding runs, so it is already in place
            // during that binding.
            cell.SetParentResponder(tableView);
            base.BeforeCellBind(tableView, cell, indexPath);
        }

        /// <summary>
        /// A new view is instantiated on every call, with the style selecting its type or nib.
        /// </summary>
        protected override UIView GetOrCreateFooterView(UITableView tableView, string cat, string style)
        {
            return BindHeaderFooterView(iOSPageHelper.InstantiateFooterView(style), tableView, cat, style);
        }

        protected override UIView GetOrCreateHeaderView(UITableView tableView, string cat, string style)
        {
            return BindHeaderFooterView(iOSPageHelper.InstantiateHeaderView(style), tableView, cat, style);
        }

        UIView BindHeaderFooterView(UIView view, UITableView tableView, string cat, string style)
        {
            // iOSPageHelper stores a linker on every header and footer it creates, and this line
            // relies on that.
            var linker = view.GetLinker()!;
            var cellModel = _frame.GetCategoryModel(cat);
            view.SetParentResponder(tableView);
            if (cellModel == null || cellModel is string)
            {
                if (linker.Context is RawBindingContext context)
                {
                    context.Values["Category"] = cat;
                    context.Values["Style"] = style;
                    linker.RebindCurrentContext();
                }
                else
                {
                    linker.BindContext(new RawBindingContext
                    {
                        Values =
                        {
                            ["Category"] = cat,
                            ["Style"] = style
                        }
                    });
                }
            }
            else
            {
                // Unbinding first detaches any earlier model before the new parameters and model
                // are applied.
                FrameBinder.Unbind(view);
                linker.ExtraParameters["Category"] = cat;
                linker.ExtraParameters["Style"] = style;
                FrameBinder.Bind(view, cellModel);
            }

            return view;
        }
    }
}
