// Stand-in for the SolmeTix framework: list adapters for table and collection views, and the list
// binders that Bootstrapper.Run registers for tables, collections and stack views.
using Foundation;
using UIKit;

namespace SolmeTix
{
    // Sections follow the items' categories in order; a cell per item, dequeued by its type name.
    sealed class Sections
    {
        readonly IListFrame _frame;
        public Sections(IListFrame frame) { _frame = frame; }

        public List<(string Category, List<object> Items)> Build()
        {
            var sections = new List<(string, List<object>)>();
            foreach (var item in _frame.Items)
            {
                var category = _frame.GetCategory(item);
                if (sections.Count == 0 || sections[^1].Item1 != category) sections.Add((category, new List<object>()));
                sections[^1].Item2.Add(item);
            }
            return sections;
        }
    }

    public class UITableViewSourceAdapter : UITableViewSource
    {
        readonly Sections _sections;
        List<(string Category, List<object> Items)> _built;

        public UITableViewSourceAdapter(IListFrame frame, UITableView tableView) { _sections = new Sections(frame); Frame = frame; }
        protected IListFrame Frame { get; }

        public override nint NumberOfSections(UITableView tableView) => (_built = _sections.Build()).Count;
        public override nint RowsInSection(UITableView tableview, nint section) => _built[(int)section].Items.Count;

        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            var item = _built[(int)indexPath.Section].Items[(int)indexPath.Row];
            var cell = tableView.DequeueReusableCell(PageHelper.StyleOf(item), indexPath);
            BeforeCellBind(tableView, cell, indexPath);
            FrameBinder.Bind(cell, item);
            return cell;
        }

        protected virtual void BeforeCellBind(UITableView tableView, UITableViewCell cell, NSIndexPath indexPath) { }

        public override UIView GetViewForHeader(UITableView tableView, nint section)
            => _built[(int)section].Category is { } c ? GetOrCreateHeaderView(tableView, c, Frame.GetCategoryStyle(c)) : null;
        public override UIView GetViewForFooter(UITableView tableView, nint section)
            => _built[(int)section].Category is { } c ? GetOrCreateFooterView(tableView, c, Frame.GetCategoryStyle(c)) : null;

        protected virtual UIView GetOrCreateHeaderView(UITableView tableView, string cat, string style) => null;
        protected virtual UIView GetOrCreateFooterView(UITableView tableView, string cat, string style) => null;
    }

    public class UICollectionViewSourceAdapter : UICollectionViewSource
    {
        readonly Sections _sections;
        List<(string Category, List<object> Items)> _built;

        public UICollectionViewSourceAdapter(IListFrame frame, UICollectionView collectionView) { _sections = new Sections(frame); }

        public override nint NumberOfSections(UICollectionView collectionView) => (_built = _sections.Build()).Count;
        public override nint GetItemsCount(UICollectionView collectionView, nint section) => _built[(int)section].Items.Count;

        public override UICollectionViewCell GetCell(UICollectionView collectionView, NSIndexPath indexPath)
        {
            var item = _built[(int)indexPath.Section].Items[(int)indexPath.Item];
            var cell = collectionView.DequeueReusableCell(PageHelper.StyleOf(item), indexPath);
            BeforeCellBind(collectionView, cell, indexPath);
            FrameBinder.Bind(cell, item);
            return cell;
        }

        protected virtual void BeforeCellBind(UICollectionView collectionView, UICollectionViewCell cell, NSIndexPath indexPath) { }
        protected string GetSectionCategory(nint section) => _built[(int)section].Category;
    }
}

namespace SolmeTix.Adapters
{
    static class ListFrameBinders
    {
        internal static void Register(ICompositionBatch batch)
        {
            batch.RegisterController(() => new TableBinder());
            batch.RegisterController(() => new CollectionBinder());
            batch.RegisterController(() => new StackBinder());
        }

        // The adapter given to WithAdapter (else the plain one) becomes the source; data-source
        // changes reload.
        sealed class TableBinder : BindingController<UITableView, IListFrame>
        {
            protected override void Bind()
            {
                View.Source = Frame.TableAdapter?.Invoke(Frame, View)
                    ?? new UITableViewSourceAdapter(Frame, View);
                SubscribeOnDataSourceChanged(Frame, View.ReloadData);
                View.ReloadData();
            }
        }

        sealed class CollectionBinder : BindingController<UICollectionView, IListFrame>
        {
            protected override void Bind()
            {
                View.Source = Frame.CollectionAdapter?.Invoke(Frame, View)
                    ?? new UICollectionViewSourceAdapter(Frame, View);
                SubscribeOnDataSourceChanged(Frame, View.ReloadData);
                View.ReloadData();
            }
        }

        // A stack view is filled with a cell per item through the adapter the list frame was extended by.
        sealed class StackBinder : BindingController<UIStackView, IListFrame>
        {
            protected override void Bind()
            {
                SubscribeOnDataSourceChanged(Frame, Fill);
                Fill();
                RunWhenUnbind(Clear);
            }

            void Fill()
            {
                Clear();
                var adapter = Frame.As<IListFrameToStackViewAdapter>();
                foreach (var item in Frame.Items)
                {
                    var cell = adapter.CreateCellForType(PageHelper.StyleOf(item));
                    View.AddArrangedSubview(cell);
                    FrameBinder.Bind(cell, item);
                }
            }

            void Clear()
            {
                foreach (var view in View.ArrangedSubviews) { FrameBinder.Unbind(view); view.RemoveFromSuperview(); }
            }
        }
    }
}
