/*
 * Supplies the view models and UIKit controllers that the binding and navigation tests build, push
 * and inspect. RecordingPageVM logs each lifecycle call into Calls and keeps the last bundles it
 * was given, so tests can assert both order and content. The controllers' LoadView methods set
 * frame paths through key-value coding on their subviews, and binding resolves those paths against
 * the view model's frames. Cells, headers and marker views decide which view each list item,
 * category or page gets.
 */
using SolmeTix.Extended.Core;
using SolmeTix.Frames.Attributes;
using UIKit;

namespace SolmeTix.Extended.iOS.Tests;

// Page view models and their controllers, found by name as an app's are.
public class RecordingPageVM : ExtendedPageVM
{
    /// <summary>
    /// Entries are "pass", "return", "resume", "pause" and "back", in call order.
    /// </summary>
    public readonly List<string> Calls = new();
    public IPageVMBundle Passed, Returned;
    /// <summary>
    /// The value HandleBackPressed returns after logging "back".
    /// </summary>
    public bool VetoBack;
    /// <summary>
    /// The type name without "PageVM", so FirstPageVM gets the title "First". The tab test reads
    /// these titles.
    /// </summary>
    public RecordingPageVM() { Title.DisplayText = GetType().Name.Replace("PageVM", ""); }
    public override void PassArguments(IPageVMBundle bundle) { Passed = bundle; Calls.Add("pass"); }
    public override void ReturnArguments(IPageVMBundle bundle) { Returned = bundle; Calls.Add("return"); }
    public override void OnResume() => Calls.Add("resume");
    public override void OnPause() => Calls.Add("pause");
    public override bool HandleBackPressed() { Calls.Add("back"); return VetoBack; }
}

public class FirstPageVM : RecordingPageVM { }
public class SecondPageVM : RecordingPageVM { }

[View] public class FirstViewController : UIViewController { }
[View] public class SecondViewController : UIViewController { }

public class NameFrame : Frame
{
    public TextFrame Name { get; } = new();
}

public class FormPageVM : RecordingPageVM
{
    public NameFrame Form { get; } = new();
}

// Built as a nib would be: its views carry BindFrame runtime attributes when the view loads.
[View]
public class FormViewController : UIViewController
{
    public readonly UILabel TitleLabel = new();
    public readonly UITextField NameField = new();
    public readonly UIButton BarButtonView = new();

    public override void LoadView()
    {
        View = new UIView(new CoreGraphics.CGRect(0, 0, 390, 844));
        Runtime(TitleLabel, "Title");
        Runtime(NameField, "Form.Name");
        Runtime(BarButtonView, "Form");
        View.AddSubview(TitleLabel);
        View.AddSubview(NameField);
        // The button is placed only inside a bar button item, which shows that binding reaches
        // views outside the view hierarchy.
        NavigationItem.RightBarButtonItems = [new UIBarButtonItem(BarButtonView)];
    }

    /// <summary>
    /// Uses key-value coding, so the BindFrame resolver receives the path just as a nib's runtime
    /// attribute would set it.
    /// </summary>
    public static void Runtime(Foundation.NSObject view, string frameName)
        => view.SetValueForKey(new Foundation.NSString(frameName), new Foundation.NSString("BindFrame"));
}

public class AddedView : UIView { }


public class ThirdPageVM : RecordingPageVM { }
[View] public class ThirdViewController : UIViewController { }

public class DialogPageVM : RecordingPageVM { }
[View]
public class DialogViewController : UIViewController
{
    public DialogViewController()
    {
        PreferredContentSize = new CoreGraphics.CGSize(200, 100);
        // These associated values are what the dialog test reads back: left inset 2 and corner
        // radius 12.
        this.SetAssociatedObject(AssociatingKeys.PopoverInsets, Foundation.NSValue.FromUIEdgeInsets(new UIEdgeInsets(1, 2, 3, 4)));
        this.SetAssociatedObject(AssociatingKeys.PopoverRadius, new Foundation.NSNumber(12));
    }
}

public class StoryPageVM : RecordingPageVM { }
public class StoryController : UIViewController { }
public class TestNavigationBar : UINavigationBar { }
[ItemView] public class PlainCell : UIView { }
[View] public class BadgeBadge : UIView { }
[HeaderView] public class TotalHeaderView : UIView { }
[FooterView] public class TotalFooterView : UIView { }
public class SumFooter : UIView { }

public class OrderItemVM : ExtendedItemVM
{
    public string Group { get; set; }
    public TextFrame Name { get; } = new();
}
public class NoteItemVM : OrderItemVM { }

// Item views carry the runtime attributes a nib would give them.
public class NamedCell
{
    /// <summary>
    /// Adds a label bound to the given frame path and returns it so tests can inspect its binding.
    /// </summary>
    public static UILabel Label(UIView cell, string frameName)
    {
        var label = new UILabel();
        FormViewController.Runtime(label, frameName);
        cell.AddSubview(label);
        return label;
    }
}
[ItemView] public class OrderTableViewCell : UITableViewCell { public readonly UILabel Name; public OrderTableViewCell() { Name = NamedCell.Label(this, "Name"); } }
public class NoteCell : UITableViewCell { }
public class NoteCollectionCell : UICollectionViewCell { }
[ItemView] public class OrderCollectionViewCell : UICollectionViewCell { public OrderCollectionViewCell() { NamedCell.Label(this, "Name"); } }
[ItemView] public class OrderCell : UIView { public OrderCell() { NamedCell.Label(this, "Name"); } }
/// <summary>
/// Bound to "Category", so the header label receives the category string itself.
/// </summary>
public class GroupCollectionHeader : UICollectionReusableView { public readonly UILabel Label; public GroupCollectionHeader() { Label = NamedCell.Label(this, "Category"); } }

public class ListsPageVM : RefreshableFrame
{
    /// <summary>
    /// The item's Group is its category. In the collection test, an item with no group produced no
    /// header.
    /// </summary>
    public ListFrame<OrderItemVM> Orders { get; } = new() { CategoryOf = o => o.Group };
    /// <summary>
    /// A single item, shown by PlainTable.
    /// </summary>
    public ListFrame<OrderItemVM> Plain { get; } = new() { DataSource = [new OrderItemVM()] };
}

[View]
public class ListsViewController : UIViewController
{
    public readonly UITableView Table = new();
    public readonly UITableView PlainTable = new();
    public readonly UICollectionView Collection = new(new CoreGraphics.CGRect(0, 0, 390, 400), new UICollectionViewFlowLayout());
    public readonly UIStackView Stack = new();
    public readonly UIScrollView Refreshable = new(), NotRefreshable = new();

    public override void LoadView()
    {
        View = new UIView(new CoreGraphics.CGRect(0, 0, 390, 844));
        foreach (var list in new UIView[] { Table, PlainTable, Collection, Stack })
        {
            // Every list except PlainTable is bound to Orders.
            FormViewController.Runtime(list, list == PlainTable ? "Plain" : "Orders");
            View.AddSubview(list);
        }
        // Turns off the default adapter, which the list test checks through the table's Source
        // type.
        PlainTable.SetAssociatedObject(AssociatingKeys.DisableDefaultAdapter, Foundation.NSNumber.FromBoolean(true));
        Collection.SetAssociatedObject(AssociatingKeys.HeaderReferenceHeight, new Foundation.NSNumber(30));
        // GroupCollectionHeader is registered under both styles that ShowLists uses for its
        // categories, "Total" and "Sum".
        foreach (var style in new[] { "Total", "Sum" })
            Collection.RegisterClassForSupplementaryView(typeof(GroupCollectionHeader), UICollectionElementKindSectionKey.Header, style);
        // Only Refreshable is marked. Both scroll views are bound to Title, so the mark alone
        // decides which one gets a refresh control.
        Refreshable.SetValueForKey(Foundation.NSNumber.FromBoolean(true), new Foundation.NSString(AssociatingKeys.InjectRefreshable));
        foreach (var scroll in new[] { Refreshable, NotRefreshable })
        {
            FormViewController.Runtime(scroll, "Title");
            View.AddSubview(scroll);
        }
    }
}

public class TabsPageVM : RecordingPageVM
{
    /// <summary>
    /// Two pages, the second one hosted in a navigation controller, which gives the tab bar its two
    /// tabs.
    /// </summary>
    public ListFrame<ExtendedPageVM> Tabs { get; } = new() { DataSource = [new FirstPageVM(), new WrappedPageVM()] };
}

// A storyboard whose initial controller is a navigation controller holding the page.
public class WrappedPageVM : RecordingPageVM { }
public class WrappedNavigation : UINavigationController
{
    /// <summary>
    /// Starts with an empty UIViewController as its root.
    /// </summary>
    public WrappedNavigation() : base(new UIViewController()) { }
}

[View]
public class TabsViewController : UITabBarController
{
    /// <summary>
    /// Binds the tab bar to the Tabs list, so the tabs follow the list's data source and selection.
    /// </summary>
    public TabsViewController() { FormViewController.Runtime(TabBar, "Tabs"); }
}

public class KeyboardPageVM : RecordingPageVM
{
    public TextEditorFrame Name { get; } = new();
    public TextEditorFrame Note { get; } = new();
    public TextFrame Plain { get; } = new();
}

[View]
public class KeyboardViewController : UIViewController
{
    public readonly UITextField NameField = new();
    public readonly UITextView NoteView = new() { Frame = new CoreGraphics.CGRect(0, 640, 390, 100) };
    public readonly UILabel PlainLabel = new();

    public override void LoadView()
    {
        View = new UIView(new CoreGraphics.CGRect(0, 0, 390, 844));
        // Each view is added together with its frame path: two editor frames and one plain text
        // frame.
        foreach (var (view, frame) in new (UIView, string)[] { (NameField, "Name"), (NoteView, "Note"), (PlainLabel, "Plain") })
        {
            FormViewController.Runtime(view, frame);
            View.AddSubview(view);
        }
    }
}

public class TestRoot : BaseRootController
{
    public int InitialViewRequests;
    /// <summary>
    /// Counts how often the base controller asks for the initial view.
    /// </summary>
    protected override void InitialViewRequested() => InitialViewRequests++;
}

// A root whose own view already holds a scroll view tagged as the root scroll.
public class TaggedScrollRoot : TestRoot
{
    public readonly UIScrollView Tagged = new();
    public UIView Layout;

    public override void LoadView()
    {
        base.LoadView();
        // Subviews[0] is read before Tagged is added, so it refers to the view that the base
        // LoadView placed first.
        Layout = View.Subviews[0];
        Tagged.SetAssociatedObject(AssociatingKeys.RootScroll, Foundation.NSNumber.FromBoolean(true));
        View.AddSubview(Tagged);
    }
}
