// Stand-in for the SolmeTix framework: modules, composition, the service locator and page lookup by name.
using System.Reflection;
using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

namespace SolmeTix
{
    public abstract class Module
    {
        public abstract void RegisterServices(ICompositionBatch batch);
    }

    public interface ICompositionBatch
    {
        void RegisterController(Func<IBindingController> factory);
        void Register<T>(Func<T> factory) where T : class;
    }

    sealed class CompositionBatch : ICompositionBatch
    {
        public void RegisterController(Func<IBindingController> factory) => FrameBinder.Register(factory);
        public void Register<T>(Func<T> factory) where T : class => Services.Register(typeof(T), factory);
    }

    static class Services
    {
        static readonly Dictionary<Type, Lazy<object>> _services = new();
        public static void Register(Type type, Func<object> factory) { lock (_services) _services[type] = new Lazy<object>(factory); }
        public static object Get(Type type)
        {
            lock (_services)
                return _services.TryGetValue(type, out var s) ? s.Value
                    : throw new InvalidOperationException("No service is registered for " + type.Name + ".");
        }
    }

    public static class Bootstrapper
    {
        // Runs every module's registrations, then adds the framework's own list binders.
        public static void Run(params Module[] modules)
        {
            var batch = new CompositionBatch();
            foreach (var module in modules) module.RegisterServices(batch);
            Adapters.ListFrameBinders.Register(batch);
        }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class ViewAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ItemViewAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class HeaderViewAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class FooterViewAttribute : Attribute { }

    // A page view model XPageVM or XVM has the name X; its views are classes named X plus a suffix
    // and marked with the view attribute of their kind.
    public static class PageHelper
    {
        public static IEnumerable<Type> ItemViewTypes => ReflectionTypes.All.Where(t => t.IsDefined(typeof(ItemViewAttribute), false));

        public static string GetPageViewModelName(ExtendedPageVM viewModel) => GetPageViewModelName(viewModel.GetType());
        public static string GetPageViewModelName(Type type) => Cut(type.Name, "PageVM", "VM");
        public static string GetItemViewModelName<T>() where T : ExtendedItemVM => Cut(typeof(T).Name, "ItemVM", "VM");

        public static Type FindPageViewModelType(string name)
            => ReflectionTypes.All.FirstOrDefault(t => t.Name == name && typeof(ExtendedPageVM).IsAssignableFrom(t));

        public static Type FindPageViewType(string name, string suffix) => Find<ViewAttribute>(name + suffix);
        public static Type FindPageViewType<T>(string suffix) where T : ExtendedPageVM => FindPageViewType(GetPageViewModelName(typeof(T)), suffix);
        public static Type FindAbstractViewType(string name, string prefix) => Find<ViewAttribute>(name + prefix);
        public static Type FindItemViewType(string name, string suffix) => Find<ItemViewAttribute>(name + suffix);
        public static Type FindHeaderViewType(string style, string suffix) => Find<HeaderViewAttribute>(style + suffix);
        public static Type FindFooterViewType(string style, string suffix) => Find<FooterViewAttribute>(style + suffix);

        internal static string StyleOf(object item) => Cut(item.GetType().Name, "ItemVM", "VM");

        public static IPageVMBundle CreateBundle() => new PageVMBundle();

        static Type Find<TAttribute>(string typeName) where TAttribute : Attribute
            => ReflectionTypes.All.FirstOrDefault(t => t.IsDefined(typeof(TAttribute), false) && string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase));

        static string Cut(string name, params string[] suffixes)
        {
            foreach (var s in suffixes) if (name.Length > s.Length && name.EndsWith(s)) return name[..^s.Length];
            return name;
        }
    }

    sealed class PageVMBundle : IPageVMBundle
    {
        readonly Dictionary<string, object> _values = new();
        public object this[string key] { get => _values.GetValueOrDefault(key); set => _values[key] = value; }
    }
}

namespace SolmeTix.Trimming
{
    // Types reached by reflection: those registered, and those of the app's loaded assemblies.
    public static class ReflectionTypes
    {
        static readonly HashSet<Type> _registered = new();

        public static void Register(Type type) { lock (_registered) _registered.Add(type); }
        public static Type Get(Type type) { Register(type); return type; }
        public static Type Find(string name) => All.FirstOrDefault(t => t.FullName == name) ?? All.FirstOrDefault(t => t.Name == name);

        internal static IEnumerable<Type> All
        {
            get
            {
                Type[] registered;
                lock (_registered) registered = _registered.ToArray();
                return registered.Concat(AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == "SolmeTix"))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }));
            }
        }
    }
}

namespace System
{
    public static class Service<T> where T : class
    {
        public static T GetInstance() => (T)SolmeTix.Services.Get(typeof(T));
    }
}
