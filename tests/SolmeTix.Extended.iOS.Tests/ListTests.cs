/*
 * Checks how list frames bind to UIKit lists: a ListsPageVM page with two tables, a collection
 * view, a stack view and two scroll views is pushed onto a test scene, and each test then inspects
 * cells, headers, adapters and refresh controls on the main thread. ShowLists is the shared setup
 * and hands the scene back so the test disposes it with a using block. The tabs test builds its
 * own TabsPageVM page instead. Every UIKit access goes through OnMain.
 */
using Foundation;
using SolmeTix.Extended.Core;
using SolmeTix.Frames.Attributes;
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class ListTests
{
    /// <summary>
    /// Declares category "A" with style "Total" and no frame, and category "B" with style "Sum"
    /// bound to vm.Title, before the items are assigned. The first test relies on this pairing: A's
    /// header has a raw context holding "A", and B's header is bound to Title with "B" as an extra
    /// parameter.
    /// </summary>
    static (Scene, ListsViewController, ListsPageVM) ShowLists(params OrderItemVM[] orders)
    {
        var scene = new Scene();
        var controller = OnMain(() => (ListsViewController)iOSPageHelper.InstantiatePageViewController<ListsPageVM>());
        // If any setup step throws, the scene is disposed here because the caller never receives
        // it.
        try
        {
            OnMain(() =>
            {
            controller.SetViewModel(new ListsPageVM());
            var vm = (ListsPageVM)controller.GetViewModel();
            vm.Orders.SetCategory("A", "Total");
            vm.Orders.SetCategory("B", "Sum", vm.Title);
            vm.Orders.DataSource = orders;
            scene.Navigation.PushViewController(controller, false);
            });
        }
        catch { scene.Dispose(); throw; }
        return (scene, controller, (ListsPageVM)OnMain(() => controller.GetViewModel()));
    }

    /// <summary>
    /// With note set, the item is a NoteItemVM, which the table shows with a NoteCell instead of an
    /// OrderTableViewCell. Group is the value that ListsPageVM.Orders uses as the category.
    /// </summary>
    static OrderItemVM Order(string name, string group = null, bool note = false)
    {
        var order = note ? new NoteItemVM { Group = group } : new OrderItemVM { Group = group };
        order.Name.DisplayText = name;
        return order;
    }

    [Fact]
    public void ATableShowsABoundCellPerItemAndHeadersPerCategory()
    {
        // Groups A, B, B give two sections, so there is one header per category and three cells in
        // item order.
        var (scene, page, vm) = ShowLists(Order("tea", "A"), Order("cake", "B"), Order("memo", "B", note: true));
        using (scene)
            OnMain(() =>
            {
                Assert.IsType<IndependentTableViewSourceAdapter>(page.Table.Source);
                var cells = page.Table.VisibleCells;
                Assert.Equal([typeof(OrderTableViewCell), typeof(OrderTableViewCell), typeof(NoteCell)], cells.Select(c => c.GetType()));
                var tea = (OrderTableViewCell)cells[0];
                Assert.Same(vm.Orders.DataSource[0], tea.GetBindedFrame());
                Assert.Same(vm.Orders.DataSource[0].Name, tea.Name.GetBindedFrame());
                // The parent chain runs from item to list to page view model.
                Assert.Same(vm.Orders, vm.Orders.DataSource[0].WeakParent);
                Assert.Same(vm, vm.Orders.WeakParent);

                var rawHeader = Assert.IsType<TotalHeaderView>(page.Table.Headers[0]);
                Assert.Equal("A", ((RawBindingContext)rawHeader.GetLinker().Context).Values["Category"]);
                var modelHeader = Assert.IsType<TotalHeaderView>(page.Table.Headers[1]);
                Assert.Same(vm.Title, modelHeader.GetBindedFrame());
                Assert.Equal("B", modelHeader.GetLinker().ExtraParameters["Category"]);
                // Only category B has a footer checked here, and it is a SumFooter.
                Assert.IsType<SumFooter>(page.Table.Footers[1]);

                // PlainTable carries DisableDefaultAdapter, so it does not get the independent
                // adapter, yet it still shows the single item of Plain.
                Assert.IsNotType<IndependentTableViewSourceAdapter>(page.PlainTable.Source);
                Assert.IsType<OrderTableViewCell>(Assert.Single(page.PlainTable.VisibleCells));
            });
    }

    [Fact]
    public void ReusedCellsKeepTheirLinkerAndAreBoundToTheirNewItem()
    {
        var (scene, page, vm) = ShowLists(Order("tea"));
        using (scene)
            OnMain(() =>
            {
                var cell = page.Table.VisibleCells[0];
                var linker = cell.GetLinker();
                // The new data source has the same count, so the visible cell and its linker are
                // expected to survive, with the cell rebound to the new item.
                vm.Orders.DataSource = [Order("coffee")];
                Assert.Same(cell, page.Table.VisibleCells[0]);
                Assert.Same(linker, cell.GetLinker());
                Assert.Same(vm.Orders.DataSource[0], cell.GetBindedFrame());
                var collectionCell = page.Collection.VisibleCells[0];
                // PrepareForReuse must unbind both table cells and collection cells.
                cell.PrepareForReuse();
                collectionCell.PrepareForReuse();
                Assert.False(cell.IsViewBinded());
                Assert.False(collectionCell.IsViewBinded());
            });
    }

    [Fact]
    public void ACollectionShowsCellsAndSizedHeadersAndAStackViewACellPerItem()
    {
        var (scene, page, vm) = ShowLists(Order("tea", "A"), Order("cake"));
        using (scene)
            OnMain(() =>
            {
                Assert.IsType<IndependentCollectionViewSourceAdapter>(page.Collection.Source);
                // 30 comes from the HeaderReferenceHeight associated object that LoadView sets on
                // the collection.
                Assert.Equal(30, (double)((UICollectionViewFlowLayout)page.Collection.CollectionViewLayout).HeaderReferenceSize.Height);
                Assert.All(page.Collection.VisibleCells, c => Assert.IsType<OrderCollectionViewCell>(c));
                Assert.Equal(2, page.Collection.VisibleCells.Length);
                // Only "tea" has a group, so there is exactly one supplementary header, and its
                // "Category" label is bound to the string "A".
                var header = Assert.IsType<GroupCollectionHeader>(Assert.Single(page.Collection.SupplementaryViews));
                Assert.Equal("A", header.Label.GetBindedFrame());

                // The stack view gets one OrderCell per item, and each row's parent responder is
                // the stack.
                Assert.Equal(2, page.Stack.ArrangedSubviews.Length);
                var row = Assert.IsType<OrderCell>(page.Stack.ArrangedSubviews[1]);
                Assert.Same(vm.Orders.DataSource[1], row.GetBindedFrame());
                Assert.Same(page.Stack, row.GetParentResponder());
            });
    }

    [Fact]
    public void TabsFollowTheListOfPagesBothWays()
    {
        using var scene = new Scene();
        var tabs = OnMain(() => (TabsViewController)iOSPageHelper.InstantiatePageViewController<TabsPageVM>());
        OnMain(() => scene.Navigation.PushViewController(tabs, false));
        var list = OnMain(() => ((TabsPageVM)tabs.GetViewModel()).Tabs);
        OnMain(() =>
        {
            // The titles come from RecordingPageVM, which strips "PageVM" from the type name. The
            // wrapped page sits inside a navigation controller, so its view model is on that
            // controller's first child.
            Assert.Equal(["First", "Wrapped"], tabs.ViewControllers.Select(c => c.TabBarItem.Title));
            Assert.Same(list.DataSource[1], tabs.ViewControllers[1].ChildViewControllers[0].GetViewModel());
            // Selection is checked in both directions: setting SelectedItemsIndexes moves the tab
            // bar, and tapping a tab updates the list.
            list.SelectedItemsIndexes = [1];
            Assert.Equal(1, (int)tabs.SelectedIndex);
            Host.TapTab(tabs, 0);
            Assert.Equal([0], list.SelectedItemsIndexes);
            Host.TapTab(tabs, 1);
            Assert.Equal([1], list.SelectedItemsIndexes);
            var old = tabs.ViewControllers[0];
            var wrapped = tabs.ViewControllers[1].ChildViewControllers[0];
            // Replacing the pages must unbind the old tab controllers, including the one nested in
            // the navigation controller.
            list.DataSource = [new ThirdPageVM()];
            Assert.False(old.IsViewBinded());
            Assert.False(wrapped.IsViewBinded());
            Assert.IsType<ThirdViewController>(Assert.Single(tabs.ViewControllers));
            var current = tabs.ViewControllers[0];
            // Clearing the navigation stack unbinds the current tab and empties the tab bar.
            scene.Navigation.SetViewControllers([], false);
            Assert.False(current.IsViewBinded());
            Assert.Empty(tabs.ViewControllers);
        });
    }

    [Fact]
    public void AMarkedScrollViewOfARefreshablePageGetsABoundRefreshControl()
    {
        // ListsPageVM is a RefreshableFrame, so the scroll view marked with InjectRefreshable gets
        // a refresh control bound to the page, and the unmarked one gets none.
        var (scene, page, vm) = ShowLists();
        using (scene)
        {
            var control = OnMain(() => page.Refreshable.RefreshControl);
            Assert.Same(vm, OnMain(() => control.GetBindedFrame()));
            Assert.Null(OnMain(() => page.NotRefreshable.RefreshControl));
            OnMain(() => scene.Navigation.SetViewControllers([], false));
            Assert.False(OnMain(() => control.IsViewBinded()));
        }
        var form = OnMain(() => (FormViewController)iOSPageHelper.InstantiatePageViewController<FormPageVM>());
        var scroll = new UIScrollView();
        // A marked scroll view added by hand to a form page and bound to the form's Title text
        // frame is expected to get no refresh control.
        OnMain(() => { scroll.SetValueForKey(NSNumber.FromBoolean(true), new NSString(AssociatingKeys.InjectRefreshable)); form.View.AddSubview(scroll); scroll.SetViewController(form); });
        using (var other = new Scene(() => new UINavigationController(form)))
        {
            OnMain(() => scroll.Bind(((FormPageVM)form.GetViewModel()).Title));
            Assert.Null(OnMain(() => scroll.RefreshControl));
        }
    }
}
