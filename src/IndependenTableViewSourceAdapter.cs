/*
 * Supplies table rows for a list frame. Each row's item picks a reusable cell by its type, the
 * cell's bindings are extracted once, and then the item is bound into it.
 */
using System;
using SolmeTix.Presentation;
using SolmeTix.Presentation.Bindings;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	public class IndependenTableViewSourceAdapter : UITableViewSourceAdapter
	{
		readonly BindingParameters _params;

		public IndependenTableViewSourceAdapter(BindingParameters @params, IListFrame frame, UITableView tableView)
			: base(frame, tableView) {
			_params = @params;
		}

		public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) {
			GetItemIndex(indexPath);
			var item = GetItemAtIndex(indexPath);
			var type = GetItemType(item);
			var cell = tableView.DequeueReusableCell(type, indexPath);
			// A null dequeue means no cell exists for this item type, and the message names the
			// expected xib or class.
			if (cell == null) {
				throw new Exception(
					String.Format(
						"There is no cellview for cellstyle. You should create xib TableViewCell_{0}.xib or cell class {1}TableViewCell.cs with UITableViewCell and ItemView attribute.",
						type, type));
			}
			// Bindings are extracted only while the cell has no linker, so a reused cell skips
			// that step.
			if (cell.GetLinker() == null) {
				cell.SetAssociatedObject("AttachedLinker", cell.ExtractBindings());
			}
			FrameBinder.Bind(cell, item);
			return cell;
		}
	}
}
