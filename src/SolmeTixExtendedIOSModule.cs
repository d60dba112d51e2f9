/*
 * Wires the iOS module into composition. It first installs lifecycle and reuse overrides on UIKit
 * view controllers, navigation bars, table and collection cells and responders. It then registers
 * binding controllers for cell registration, binding contexts, activity observation, refresh
 * injection and responder parents, followed by linker extraction and default list adapters for
 * table and collection views. Next come binders for list frames with tab bars, text editor return
 * keys, the application view cycle, page titles and active state, and stack-view adapters. Finally
 * it registers the navigation, application, stylization and view-factory services and the
 * extensions. The simple-interactions extension is registered together with an
 * ApplicationExtendController, which attaches it at application level.
 */
namespace SolmeTix.Extended.iOS
{
    public class SolmeTixExtendedIOSModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            UIViewControllerOverrides.OverrideViewDidLoad();
            UIViewControllerOverrides.OverrideViewDidAppear();
            UIViewControllerOverrides.OverrideDidMoveToParentViewController();
            UIViewControllerOverrides.OverrideViewWillAppear();
            UIViewControllerOverrides.OverrideViewWillDisappear();
            UIViewControllerOverrides.OverrideViewDidDisappear();
            UINavigationBarDelegateOverrides.OverrideShouldPopItem();
            UITableViewCellOverrides.OverridePrepareForReuse();
            UICollectionReusableViewOverrides.OverridePrepareForReuse();
            UIResponderOverrides.OverrideBecomeFirstResponder();
            UIResponderOverrides.OverrideResignFirstResponder();

            batch.RegisterController(() => new UICollectionViewCellsRegisterController());
            batch.RegisterController(() => new UITableViewCellsRegisterController());
            batch.RegisterController(() => new UIResponderBindingContextController());
            batch.RegisterController(() => new UIViewControllerObservingController());
            batch.RegisterController(() => new UIScrollViewInjectRefreshableController());
            batch.RegisterController(() => new UIResponderParentController());

            batch.RegisterController(() => new UITableViewCellLinkerExtractingController());
            batch.RegisterController(() => new UICollectionViewCellLinkerExtractingController());
            batch.RegisterController(() => new UITableViewInjectAdapterController());
            batch.RegisterController(() => new UICollectionViewInjectAdapterController());

            batch.RegisterController(() => new ListFrameWithTabBarBinder());

            batch.RegisterController(() => new TextEditorReturnKeyController());
            batch.RegisterController(() => new iOSApplicationViewCycleBinder());
            batch.RegisterController(() => new ExtendedPageVMWithUIViewControllerTitleBinder());
            batch.RegisterController(() => new ExtendedPageVMWithUIViewControllerActiveStateBinder());
            batch.RegisterController(() => new UIStackViewWithListFrameAdapterController());

            batch.Register<Core.IGlobalNavigationManager>(() => new GlobalNavigationManager());
            batch.Register<Core.IApplicationManager>(() => new ApplicationManager());
            batch.Register<INavStylizationService>(() => new EmptyNavStylizationService());
            batch.Register<IViewFactory>(() => new iOSViewFactory());

            batch.RegisterViewControllerExtention<Core.INavigationManager, ViewControllerNavigationManagerExtention>(false);
            batch.RegisterExtention<Core.ISimpleInteractions, SimpleInteractionsExtention>(false);
            // This controller calls SimpleInteractionsExtention.OnExtended with the application
            // and its ApplicationVM.
            batch.RegisterController(() => new ApplicationExtendController<Core.ISimpleInteractions, SimpleInteractionsExtention>());
        }
    }
}
