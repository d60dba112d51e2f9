/*
 * Creates page controllers, navigation controllers and nib-backed views for the binding layer.
 * Each lookup first asks PageHelper for a matching managed type and creates it with Activator.
 * Otherwise it falls back to a storyboard, or to a nib named from a prefix and the page, item or
 * style name. Views made here get a binding linker from LayoutAttributesHelper stored under
 * AttachedLinker, which the table and collection adapters then reuse.
 */
using System;
using Foundation;
using UIKit;
using System.Linq;
using System.Runtime.InteropServices;
using SolmeTix.Extended.Core;
using SolmeTix.Trimming;
#nullable enable
namespace SolmeTix.Extended.iOS
{
    public static class iOSPageHelper
    {
        public static UINavigationController InstantiateNavigationController(string? navBarTypeName = null)
        {
            Type? navBarType = null;
            // With no name, the bar type comes from BindableApplication.DefaultNavigationBarType;
            // an application of any other kind gets a plain UINavigationController.
            if (navBarTypeName == null)
            {
                var application = UIApplication.SharedApplication as BindableApplication;
                if (application == null)
                {
                    return new UINavigationController();
                }
                navBarType = application.DefaultNavigationBarType;
            }
            else
            {
                navBarType = ReflectionTypes.Find(navBarTypeName);
            }
            // A null bar type gives the default navigation bar, and no custom toolbar type is set.
            return new UINavigationController(navBarType, null);
        }

        public static UIView InstatiateViewWithPrefix(string name, string prefix)
        {
            var viewType = PageHelper.FindAbstractViewType(name, prefix);

            UIView view;
            // For example, name "Profile" with prefix "Badge" falls back to the nib
            // "Badge_Profile", and only its first top-level object is used.
            if (viewType == null)
            {
                var nibViewObjects = NSBundle.MainBundle.LoadNib($"{prefix}_{name}", null, null);
                if (nibViewObjects is null || nibViewObjects.Count == 0)
                {
                    throw new Exception($"There is no view in NIB with name {prefix}_{name}. You should create view in NIB or class {name}{prefix} with View attribute.");
                }
                view = nibViewObjects.GetItem<UIView>(0);
            }
            else
            {
                // The found type is created through its parameterless constructor.
                view = (UIView)Activator.CreateInstance(ReflectionTypes.Get(viewType));
            }

            // The whole view tree is scanned once here, so later binding can reuse the stored
            // linker.
            var linker = LayoutAttributesHelper.ExtractBindings(view);
            view.SetAssociatedObject( "AttachedLinker", linker);
            return view;
        }

        public static UINavigationController WrapInNavigationController(this UIViewController self, string? navBarTypeName = null)
        {
            // An existing navigation controller is returned unchanged, and navBarTypeName is
            // ignored.
            if (self is UINavigationController)
            {
                return (UINavigationController)self;
            }

            Type? navBarType;
            if (navBarTypeName == null)
            {
                navBarType = self.RecognizeNavigationBarType();
            }
            else
            {
                navBarType = ReflectionTypes.Find(navBarTypeName);
            }
            var navController = new UINavigationController(navBarType, null);
            // The page becomes the only, root controller and is set without animation.
            navController.SetViewControllers(new[] { self }, false);
            return navController;
        }

        public static UIViewController UnwrapFromNavigationController(this UIViewController self)
        {
            if (self is UINavigationController navController)
            {
                // An empty stack returns the navigation controller itself.
                return navController.ViewControllers.FirstOrDefault() ?? self;
            }
            return self;
        }

        private static Type? RecognizeNavigationBarType(this UIViewController self)
        {
            // The bar type is taken in this order: the page's own override, then the application
            // default, then null for the default bar.
            string? navigationBarType = UIViewOverrides.GetNavigationBarType(self);
            if (navigationBarType == null)
            {
                var application = UIApplication.SharedApplication as BindableApplication;
                if (application == null)
                {
                    return null;
                }
                return application.DefaultNavigationBarType;
            }
            return ReflectionTypes.Find(navigationBarType);
        }

        public static UIViewController InstantiatePageViewController(this ExtendedPageVM viewModel)
        {
            // When the page resolves to a navigation controller, the view model goes to its first
            // child, so that controller must already hold a root page.
            var controller = InstantiatePageViewController(PageHelper.GetPageViewModelName(viewModel));
            if (controller is UINavigationController)
            {
                (controller.ChildViewControllers[0]!).SetViewModel(viewModel);
            }
            else
            {
                controller.SetViewModel(viewModel);
            }
            return controller;
        }

        public static UIViewController InstantiatePageViewController(Type viewModelType)
        {
            // Only the view model type's name is stored, as VMType, and no view model instance is
            // created.
            var controller = InstantiatePageViewController(PageHelper.GetPageViewModelName(viewModelType));
            if (controller is UINavigationController)
            {
                (controller.ChildViewControllers[0]!).SetAssociatedObject("VMType", new NSString(viewModelType.Name));
            }
            else
            {
                controller.SetAssociatedObject("VMType", new NSString(viewModelType.Name));
            }
            return controller;
        }

        public static UIViewController InstantiatePageViewController(string name)
        {
            var controllerType = FindPageViewControllerType(name);
            // A managed controller type wins over a storyboard of the same name; otherwise the
            // storyboard's initial controller is used, and a missing one throws.
            if (controllerType != null)
            {
                return (UIViewController)Activator.CreateInstance(ReflectionTypes.Get(controllerType));
            }
            var storyboard = UIStoryboard.FromName(name, null);
            if (storyboard == null)
            {
                throw new Exception("There is no storyboard or viewcontroller for name: " + name);
            }
            var controller = storyboard.InstantiateInitialViewController();
            if (controller == null)
            {
                throw new Exception("There is no initial viewcontroller in storyboard for name: " + name);
            }
            return controller;
        }

        public static UIViewController InstantiatePageViewController<T>() where T : ExtendedPageVM
        {
            return InstantiatePageViewController(typeof(T));
        }

        /// <summary>
        /// This is an extension on the cell name: for "Ticket" with no matching type, the nib
        /// "Cell_Ticket" is loaded.
        /// </summary>
        public static UIView InstantiateItemCell(this string name)
        {
            var cellType = FindItemViewCellType(name);

            UIView cell;
            if (cellType == null)
            {
                var nibViewObjects = NSBundle.MainBundle.LoadNib($"Cell_{name}", null, null);
                if (nibViewObjects is null || nibViewObjects.Count == 0)
                {
                    throw new Exception($"There is no view in NIB with name Cell_{name}. You should create view in NIB or class {name}Cell with ItemView attribute.");
                }
                cell = nibViewObjects.GetItem<UIView>(0);
            }
            else
            {
                cell = (UIView)Activator.CreateInstance(ReflectionTypes.Get(cellType));
            }

            var linker = LayoutAttributesHelper.ExtractBindings(cell);
            cell.SetAssociatedObject( "AttachedLinker", linker);
            return cell;
        }

        /// <summary>
        /// The cell name comes from the item view model type through PageHelper.
        /// </summary>
        public static UIView InstantiateItemCell<T>() where T : ExtendedItemVM
        {
            return InstantiateItemCell(PageHelper.GetItemViewModelName<T>());
        }

        public static Type? FindPageViewControllerType(string typeName)
        {
            return PageHelper.FindPageViewType(typeName, "viewcontroller");
        }

        /// <summary>
        /// Used by the table adapter for section headers; without a header type it loads "Header_"
        /// plus the style, for example "Header_Summary".
        /// </summary>
        public static UIView InstantiateHeaderView(string style)
        {
            var cellType = PageHelper.FindHeaderViewType(style, "headerview");

            UIView cell;
            if (cellType == null)
            {
                var nibViewObjects = NSBundle.MainBundle.LoadNib($"Header_{style}", null, null);
                if (nibViewObjects is null || nibViewObjects.Count == 0)
                {
                    throw new Exception($"There is no view in NIB with name Header_{style}. You should create view in NIB or class {style}HeaderView with HeaderView attribute.");
                }
                cell = nibViewObjects.GetItem<UIView>(0);
            }
            else
            {
                cell = (UIView)Activator.CreateInstance(ReflectionTypes.Get(cellType));
            }

            var linker = LayoutAttributesHelper.ExtractBindings(cell);
            cell.SetAssociatedObject( "AttachedLinker", linker);
            return cell;
        }

        /// <summary>
        /// Works like InstantiateHeaderView, but with "footerview" types and "Footer_" nibs.
        /// </summary>
        public static UIView InstantiateFooterView(string style)
        {
            var cellType = PageHelper.FindFooterViewType(style, "footerview");

            UIView cell;
            if (cellType == null)
            {
                var nibViewObjects = NSBundle.MainBundle.LoadNib($"Footer_{style}", null, null);
                if (nibViewObjects is null || nibViewObjects.Count == 0)
                {
                    throw new Exception($"There is no view in NIB with name Footer_{style}. You should create view in NIB or class {style}FooterView with FooterView attribute.");
                }
                cell = nibViewObjects.GetItem<UIView>(0);
            }
            else
            {
                cell = (UIView)Activator.CreateInstance(ReflectionTypes.Get(cellType));
            }

            var linker = LayoutAttributesHelper.ExtractBindings(cell);
            cell.SetAssociatedObject( "AttachedLinker", linker);
            return cell;
        }

        /// <summary>
        /// Passes the page view model type to PageHelper instead of a name.
        /// </summary>
        public static Type? FindPageViewControllerType<T>() where T : ExtendedPageVM, new()
        {
            return PageHelper.FindPageViewType<T>("viewcontroller");
        }

        /// <summary>
        /// Each Find method passes PageHelper a fixed lowercase kind string; InstantiateItemCell
        /// uses the plain "cell" kind, not the table or collection cell kinds.
        /// </summary>
        public static Type? FindItemViewCellType(string typeName)
        {
            return PageHelper.FindItemViewType(typeName, "cell");
        }

        public static Type? FindHeaderViewType(string style)
        {
            return PageHelper.FindHeaderViewType(style, "headerview");
        }

        public static Type? FindFooterViewType(string style)
        {
            return PageHelper.FindFooterViewType(style, "footerview");
        }

        public static Type? FindItemTableViewCellType(string typeName)
        {
            return PageHelper.FindItemViewType(typeName, "tableviewcell");
        }

        public static Type? FindItemCollectionViewCellType(string typeName)
        {
            return PageHelper.FindItemViewType(typeName, "collectionviewcell");
        }
    }
}
