// Stand-in for iOS's UIKit lists: table and collection views that keep their source, ask it for
// every section, row, header and footer on ReloadData, and dequeue registered cells with reuse.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit;

public static class UICollectionElementKindSectionKey
{
    public static readonly NSString Header = new("UICollectionElementKindSectionHeader");
    public static readonly NSString Footer = new("UICollectionElementKindSectionFooter");
}

// Registered classes and nibs by reuse identifier, with a pool of cells given back by ReloadData.
class ReuseRegistry
{
    readonly Dictionary<string, Func<NSObject>> _makers = new();
    readonly Dictionary<string, Stack<NSObject>> _pool = new();

    public void Register(Type type, string id) => _makers[id] = () => (NSObject)Activator.CreateInstance(type);
    public void Register(UINib nib, string id) => _makers[id] = () => nib.Instantiate(null, null)[0];
    public void GiveBack(string id, NSObject view)
    {
        if (id == null) return;
        if (!_pool.TryGetValue(id, out var s)) _pool[id] = s = new();
        s.Push(view);
    }

    public T Dequeue<T>(string id, Action<T, string> setId, Action<T> prepare) where T : NSObject
    {
        if (_pool.TryGetValue(id, out var s) && s.Count > 0) { var reused = (T)s.Pop(); prepare(reused); return reused; }
        if (!_makers.TryGetValue(id, out var make))
            throw new ObjCException($"unable to dequeue a cell with identifier {id} - must register a nib or a class for the identifier");
        var made = (T)make();
        setId(made, id);
        return made;
    }
}

public class UITableViewCell : UIView
{
    public string ReuseIdentifier { get; internal set; }
    public virtual void PrepareForReuse() => Runtime.Send(this, "prepareForReuse", declaringClass: typeof(UITableViewCell));
}

public abstract class UITableViewSource : NSObject
{
    public virtual nint NumberOfSections(UITableView tableView) => 1;
    public abstract nint RowsInSection(UITableView tableview, nint section);
    public abstract UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath);
    public virtual UIView GetViewForHeader(UITableView tableView, nint section) => null;
    public virtual UIView GetViewForFooter(UITableView tableView, nint section) => null;
}

public class UITableView : UIScrollView
{
    readonly ReuseRegistry _reuse = new();
    readonly List<UITableViewCell> _cells = new();
    readonly List<UIView> _headers = new(), _footers = new();

    public UITableViewSource Source { get; set; }
    /// <summary>
    /// VisibleCells holds every row that ReloadData built, including rows off screen, while UIKit
    /// returns only the cells on screen.
    /// </summary>
    public UITableViewCell[] VisibleCells => _cells.ToArray();
    public UIView[] Headers => _headers.ToArray();
    public UIView[] Footers => _footers.ToArray();

    public void RegisterClassForCellReuse(Type cellType, string reuseIdentifier) => _reuse.Register(cellType, reuseIdentifier);
    public void RegisterNibForCellReuse(UINib nib, string reuseIdentifier) => _reuse.Register(nib, reuseIdentifier);

    public UITableViewCell DequeueReusableCell(string reuseIdentifier, NSIndexPath indexPath)
        => _reuse.Dequeue<UITableViewCell>(reuseIdentifier, (c, id) => c.ReuseIdentifier = id, c => c.PrepareForReuse());

    public void ReloadData()
    {
        // Cells go back to the reuse pool only here, so a dequeue finds a used cell only after a
        // reload; UIKit also recycles cells as they scroll off screen.
        foreach (var c in _cells) { c.RemoveFromSuperview(); _reuse.GiveBack(c.ReuseIdentifier, c); }
        _cells.Clear(); _headers.Clear(); _footers.Clear();
        if (Source == null) return;
        for (nint s = 0; s < Source.NumberOfSections(this); s++)
        {
            if (Source.GetViewForHeader(this, s) is { } header) _headers.Add(header);
            for (nint r = 0; r < Source.RowsInSection(this, s); r++)
            {
                var cell = Source.GetCell(this, NSIndexPath.FromRowSection(r, s));
                _cells.Add(cell);
                AddSubview(cell);
            }
            if (Source.GetViewForFooter(this, s) is { } footer) _footers.Add(footer);
        }
    }
}

public class UICollectionReusableView : UIView
{
    public string ReuseIdentifier { get; internal set; }
    public virtual void PrepareForReuse() => Runtime.Send(this, "prepareForReuse", declaringClass: typeof(UICollectionReusableView));
}

public class UICollectionViewCell : UICollectionReusableView
{
}

public class UICollectionViewLayout : NSObject { }
public class UICollectionViewFlowLayout : UICollectionViewLayout
{
    public CGSize HeaderReferenceSize { get; set; }
    public CGSize FooterReferenceSize { get; set; }
}

public abstract class UICollectionViewSource : NSObject
{
    public virtual nint NumberOfSections(UICollectionView collectionView) => 1;
    public abstract nint GetItemsCount(UICollectionView collectionView, nint section);
    public abstract UICollectionViewCell GetCell(UICollectionView collectionView, NSIndexPath indexPath);
    public virtual UICollectionReusableView GetViewForSupplementaryElement(UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath) => null;
}

public class UICollectionView : UIScrollView
{
    readonly ReuseRegistry _cellReuse = new();
    readonly Dictionary<string, ReuseRegistry> _supplementary = new();
    readonly List<UICollectionReusableView> _cells = new(), _supplementaryViews = new();

    public UICollectionView(CGRect frame, UICollectionViewLayout layout) : base(frame) { CollectionViewLayout = layout; }
    public UICollectionViewLayout CollectionViewLayout { get; set; }
    public UICollectionViewSource Source { get; set; }
    public UICollectionViewCell[] VisibleCells => _cells.OfType<UICollectionViewCell>().ToArray();
    public UICollectionReusableView[] SupplementaryViews => _supplementaryViews.ToArray();

    public void RegisterClassForCell(Type cellType, string reuseIdentifier) => _cellReuse.Register(cellType, reuseIdentifier);
    public void RegisterNibForCell(UINib nib, string reuseIdentifier) => _cellReuse.Register(nib, reuseIdentifier);
    public void RegisterClassForSupplementaryView(Type cellType, NSString kind, string reuseIdentifier) => Supplementary(kind).Register(cellType, reuseIdentifier);
    ReuseRegistry Supplementary(string kind) => _supplementary.TryGetValue(kind, out var r) ? r : _supplementary[kind] = new();

    public UICollectionViewCell DequeueReusableCell(string reuseIdentifier, NSIndexPath indexPath)
        => _cellReuse.Dequeue<UICollectionViewCell>(reuseIdentifier, (c, id) => c.ReuseIdentifier = id, c => c.PrepareForReuse());

    public UICollectionReusableView DequeueReusableSupplementaryView(NSString kind, string identifier, NSIndexPath indexPath)
        => Supplementary(kind).Dequeue<UICollectionReusableView>(identifier, (c, id) => c.ReuseIdentifier = id, c => c.PrepareForReuse());

    public void ReloadData()
    {
        foreach (var c in _cells) { c.RemoveFromSuperview(); _cellReuse.GiveBack(c.ReuseIdentifier, c); }
        _cells.Clear();
        _supplementaryViews.Clear();
        if (Source == null) return;
        var flow = CollectionViewLayout as UICollectionViewFlowLayout;
        for (nint s = 0; s < Source.NumberOfSections(this); s++)
        {
            var path = NSIndexPath.FromItemSection(0, s);
            // Only the header's height is checked, and the footer's likewise, whereas UIKit's flow
            // layout uses the width instead when it scrolls horizontally.
            if (flow?.HeaderReferenceSize.Height > 0 && Source.GetViewForSupplementaryElement(this, UICollectionElementKindSectionKey.Header, path) is { } header)
                _supplementaryViews.Add(header);
            for (nint i = 0; i < Source.GetItemsCount(this, s); i++)
            {
                var cell = Source.GetCell(this, NSIndexPath.FromItemSection(i, s));
                _cells.Add(cell);
                AddSubview(cell);
            }
            if (flow?.FooterReferenceSize.Height > 0 && Source.GetViewForSupplementaryElement(this, UICollectionElementKindSectionKey.Footer, path) is { } footer)
                _supplementaryViews.Add(footer);
        }
    }
}
