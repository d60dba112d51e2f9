/*
 * Tests of the registered IViewFactory. CreateView turns a name plus a kind, in either letter
 * case, into a controller class, storyboard controller or view, and gives created cells and
 * footers a linker. Missing views produce messages that name what the factory looked for. Pages
 * wrap in navigation controllers that use the bar type set on the page.
 */
using UIKit;
using Xunit;
using static SolmeTix.Extended.iOS.Tests.TestApplication;

namespace SolmeTix.Extended.iOS.Tests;

public class ViewFactoryTests
{
    /// <summary>
    /// The factory is resolved from the service registry on each access, so each test reads App
    /// first to make sure initialization has registered it.
    /// </summary>
    static IViewFactory Factory => Service<IViewFactory>.GetInstance();

    [Fact]
    public void ViewsAreMadeByNameFromClassesStoryboardsAndNibsWithTheirLinkers()
    {
        _ = App;
        OnMain(() =>
        {
            Assert.IsType<FirstViewController>(Factory.CreateView("First", "Page"));
            Assert.IsType<StoryController>(Factory.CreateView("Story", "viewcontroller"));
            var cell = Assert.IsType<PlainCell>(Factory.CreateView("Plain", "cell"));
            Assert.NotNull(cell.GetLinker());
            Assert.IsType<TotalHeaderView>(Factory.CreateView("Total", "header"));
            Assert.NotNull(Assert.IsType<SumFooter>(Factory.CreateView("Sum", "Footer")).GetLinker());
            Assert.IsType<BadgeBadge>(Factory.CreateView("Badge", "badge"));
            var story = iOSPageHelper.InstantiatePageViewController<StoryPageVM>();
            // The instantiated page stores its view model type name as an associated object.
            Assert.Equal("StoryPageVM", story.GetAssociatedObject<Foundation.NSString>(AssociatingKeys.VMType).ToString());
        });
    }

    [Fact]
    public void MissingViewsGiveClearErrors()
    {
        _ = App;
        OnMain(() =>
        {
            // Each kind adds its own prefix to the name in the message, for example tableviewcell
            // gives Cell_Nowhere, while the page message uses the bare name.
            Assert.Equal("There is no storyboard or viewcontroller for name: Nowhere", Assert.Throws<Exception>(() => Factory.CreateView("Nowhere", "page")).Message);
            Assert.StartsWith("There is no view in NIB with name Cell_Nowhere.", Assert.Throws<Exception>(() => Factory.CreateView("Nowhere", "tableviewcell")).Message);
            Assert.StartsWith("There is no view in NIB with name Header_Nowhere.", Assert.Throws<Exception>(() => Factory.CreateView("Nowhere", "headerview")).Message);
            Assert.StartsWith("There is no view in NIB with name Footer_Nowhere.", Assert.Throws<Exception>(() => Factory.CreateView("Nowhere", "footer")).Message);
            Assert.StartsWith("There is no view in NIB with name badge_Nowhere.", Assert.Throws<Exception>(() => Factory.CreateView("Nowhere", "badge")).Message);
        });
    }

    [Fact]
    public void PagesAreWrappedInNavigationControllersWithTheirBarType()
    {
        _ = App;
        OnMain(() =>
        {
            var page = new FirstViewController();
            // The bar type is given by class name, and WrapInNavigationController creates a bar of
            // that class.
            page.SetNavigationBarType(nameof(TestNavigationBar));
            var nav = page.WrapInNavigationController();
            Assert.IsType<TestNavigationBar>(nav.NavigationBar);
            // Wrapping a navigation controller returns it unchanged, and unwrapping returns the
            // root page from the navigation controller or the page itself.
            Assert.Same(nav, nav.WrapInNavigationController());
            Assert.Same(page, nav.UnwrapFromNavigationController());
            Assert.Same(page, page.UnwrapFromNavigationController());
            Assert.Equal(typeof(UINavigationBar), new SecondViewController().WrapInNavigationController().NavigationBar.GetType());
            // InstantiateNavigationController takes the full type name; without one it uses a
            // plain UINavigationBar, as does a page with no bar type set.
            Assert.IsType<TestNavigationBar>(iOSPageHelper.InstantiateNavigationController(typeof(TestNavigationBar).FullName).NavigationBar);
            Assert.Equal(typeof(UINavigationBar), iOSPageHelper.InstantiateNavigationController().NavigationBar.GetType());
        });
    }
}
