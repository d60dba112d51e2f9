/*
 * Registers this assembly's binders, controllers and helper types with ReflectionTypes when the
 * module loads. Each type is found by its assembly-qualified name, so every entry must match the
 * real namespace, type name and assembly name exactly.
 */
using SolmeTix.Trimming;

namespace SolmeTix.Generated;

internal static class ReflectionRegistration
{
    /// <summary>
    /// As a module initializer, this runs once before other code in the assembly is used, so the
    /// registrations exist before any binding starts.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize()
    {
        // The `2 suffix is the runtime name of a generic type with two type parameters, so the
        // open generic definition is registered, not a closed type.
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.ApplicationExtendController`2, SolmeTix.Extended.iOS", throwOnError: true)!);
        // throwOnError true makes a renamed or missing type raise an exception during module load
        // instead of passing null to Register; the ! only suppresses the nullable warning.
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.ExtendedPageVMWithUIViewControllerActiveStateBinder, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.ExtendedPageVMWithUIViewControllerTitleBinder, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.ListFrameWithTabBarBinder, SolmeTix.Extended.iOS", throwOnError: true)!);
        // Non-public types such as this one and UIStackViewWithListFrameAdapterController are
        // listed too, because lookup by name does not depend on accessibility.
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.TextEditorReturnKeyController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UICollectionViewCellLinkerExtractingController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UICollectionViewCellsRegisterController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UICollectionViewInjectAdapterController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIResponderBindingContextController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIResponderParentController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIScrollViewInjectRefreshableController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIStackViewWithListFrameAdapterController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UITableViewCellLinkerExtractingController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UITableViewCellsRegisterController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UITableViewInjectAdapterController, SolmeTix.Extended.iOS", throwOnError: true)!);
        // This is the generic controller that the composition extension methods construct for each
        // registered extension pair.
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIViewControllerExtendController`2, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.UIViewControllerObservingController, SolmeTix.Extended.iOS", throwOnError: true)!);
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.iOSApplicationViewCycleBinder, SolmeTix.Extended.iOS", throwOnError: true)!);
        // BindableApplication.InitializeKeyboard creates this type.
        global::SolmeTix.Trimming.ReflectionTypes.Register(global::System.Type.GetType("SolmeTix.Extended.iOS.iOSDefaultKeyboardFrame, SolmeTix.Extended.iOS", throwOnError: true)!);
    }
}
