// Stand-in for the SolmeTix framework: frames, view models, list frames and the contracts the module implements.
using System.Collections;
using System.ComponentModel;
using SolmeTix.Extended.Core;

namespace SolmeTix
{
    public interface IFrame
    {
        IFrame WeakParent { get; set; }
    }

    public interface IPageVM : IFrame
    {
        bool Active { get; set; }
    }

    // Turns a runtime attribute set on a view (a key and its value) into what it stands for.
    public abstract class Resolver(string key)
    {
        public string Key { get; } = key;
        public abstract void Resolve(UIKit.UIView view, Foundation.NSObject value);
    }

    public class Resolver<TView, TValue>(string key, Action<TView, TValue> resolve) : Resolver(key)
        where TView : UIKit.UIView where TValue : Foundation.NSObject
    {
        public override void Resolve(UIKit.UIView view, Foundation.NSObject value)
        {
            if (view is TView v && value is TValue t) resolve(v, t);
        }
    }

    public interface IBindingContext
    {
        object GetSubFrameByName(string name);
    }

    public interface IExtendableVM
    {
        T As<T>() where T : class;
        void ExtendBy<T>(T extension) where T : class;
    }

    // A frame announces its property changes, finds its sub-frames (public properties) by name and
    // can be extended by other objects.
    public class Frame : IFrame, IBindingContext, IExtendableVM, INotifyPropertyChanged
    {
        readonly Dictionary<Type, object> _extensions = new();
        WeakReference<IFrame> _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public IFrame WeakParent
        {
            get => _parent != null && _parent.TryGetTarget(out var p) ? p : null;
            set => _parent = value == null ? null : new WeakReference<IFrame>(value);
        }

        protected void FirePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            FirePropertyChanged(name);
        }

        public virtual object GetSubFrameByName(string name) => GetType().GetProperty(name)?.GetValue(this);

        public T As<T>() where T : class => _extensions.TryGetValue(typeof(T), out var e) ? (T)e : this as T;
        public void ExtendBy<T>(T extension) where T : class => _extensions[typeof(T)] = extension;
    }

    public class RawBindingContext : IBindingContext
    {
        public Dictionary<string, object> Values { get; } = new();
        public object GetSubFrameByName(string name) => Values.GetValueOrDefault(name);
    }

    public class TextFrame : Frame
    {
        string _displayText;
        public string DisplayText { get => _displayText; set => Set(ref _displayText, value, nameof(DisplayText)); }
    }

    public enum EditorRequestType { Next }

    public interface ITextEditorFrame : IFrame
    {
        event Action<EditorRequestType> ActionRequested;
    }

    public class TextEditorFrame : TextFrame, ITextEditorFrame
    {
        public event Action<EditorRequestType> ActionRequested;
        public void RequestAction(EditorRequestType type) => ActionRequested?.Invoke(type);
    }

    public interface IKeyboardFrame : IFrame
    {
        IFrame FocusedFrame { get; set; }
        bool Editing { get; set; }
        event Action<ITextEditorFrame, EditorRequestType> ActionRequested;
    }

    public interface IViewFactory
    {
        object CreateView(string style, string prefix);
    }

    public interface IListFrameToStackViewAdapter
    {
        UIKit.UIView CreateCellForType(string type);
    }

    public interface IListFrame : IFrame, IExtendableVM
    {
        IList Items { get; }
        event Action DataSourceChanged;
        string GetCategory(object item);
        string GetCategoryStyle(string category);
        object GetCategoryModel(string category);
        void WithAdapter(Func<IListFrame, UIKit.UITableView, UIKit.UITableViewSource> factory);
        void WithAdapter(Func<IListFrame, UIKit.UICollectionView, UIKit.UICollectionViewSource> factory);
        Func<IListFrame, UIKit.UITableView, UIKit.UITableViewSource> TableAdapter { get; }
        Func<IListFrame, UIKit.UICollectionView, UIKit.UICollectionViewSource> CollectionAdapter { get; }
    }

    // Items, the selection, and categories: each item's category (CategoryOf) gives its section,
    // whose header and footer have a style and an optional model.
    public class ListFrame<T> : Frame, IListFrame
    {
        IList<T> _dataSource = new List<T>();
        int[] _selected = [];
        readonly Dictionary<string, (string Style, object Model)> _categories = new();

        public event Action DataSourceChanged;
        public Func<IListFrame, UIKit.UITableView, UIKit.UITableViewSource> TableAdapter { get; private set; }
        public Func<IListFrame, UIKit.UICollectionView, UIKit.UICollectionViewSource> CollectionAdapter { get; private set; }
        public Func<T, string> CategoryOf { get; set; }

        public IList<T> DataSource
        {
            get => _dataSource;
            set { _dataSource = value ?? new List<T>(); DataSourceChanged?.Invoke(); }
        }
        IList IListFrame.Items => (IList)_dataSource;

        public int[] SelectedItemsIndexes { get => _selected; set => Set(ref _selected, value ?? [], nameof(SelectedItemsIndexes)); }

        public void SetCategory(string category, string style, object model = null) => _categories[category] = (style, model);
        public string GetCategory(object item) => CategoryOf?.Invoke((T)item);
        public string GetCategoryStyle(string category) => _categories.TryGetValue(category, out var c) ? c.Style : category;
        public object GetCategoryModel(string category) => _categories.TryGetValue(category, out var c) ? c.Model : null;

        public void WithAdapter(Func<IListFrame, UIKit.UITableView, UIKit.UITableViewSource> factory) => TableAdapter = factory;
        public void WithAdapter(Func<IListFrame, UIKit.UICollectionView, UIKit.UICollectionViewSource> factory) => CollectionAdapter = factory;
    }

    public static class TaskExtensionMethods
    {
        public struct Void { }
    }
}

namespace SolmeTix.Frames.Attributes
{
    // A page view model that can be refreshed by pulling its scroll view.
    public class RefreshableFrame : ExtendedPageVM { }
}

namespace SolmeTix.Extended.Core
{
    public interface IPageVMBundle
    {
        object this[string key] { get; set; }
    }

    public interface IExtention
    {
        void CleanUp();
    }

    public class PageVM : Frame, IPageVM
    {
        bool _active;
        public bool Active { get => _active; set => Set(ref _active, value, nameof(Active)); }
    }

    public class ExtendedPageVM : PageVM
    {
        public TextFrame Title { get; } = new();
        public string Tag { get; set; }
        public INavigationManager NavigationManager => As<INavigationManager>();
        public virtual void PassArguments(IPageVMBundle bundle) { }
        public virtual void ReturnArguments(IPageVMBundle bundle) { }
        public virtual bool HandleBackPressed() => false;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
    }

    public class ExtendedItemVM : Frame { }

    public interface IApplicationVM : IFrame
    {
        void SetHidden(bool hidden);
    }

    public class ApplicationVM : Frame, IApplicationVM
    {
        bool _hidden;
        public bool Hidden => _hidden;
        public void SetHidden(bool hidden) => Set(ref _hidden, hidden, nameof(Hidden));
    }

    public interface IApplicationView { }

    public interface IApplicationManager
    {
        IApplicationView Application { get; }
    }

    [Flags]
    public enum NavParams
    {
        NoRule = 0,
        AddToBackStack = 1,
        Replace = 2,
        ReplaceButNoAddToBackStack = 4,
        Push = AddToBackStack,
        Clear = Replace,
        Single = ReplaceButNoAddToBackStack,
        ClearNoAnimation = Clear | 8,
    }

    public class TransitionStyle
    {
        public string Name { get; set; }
    }

    public class ShowInfo
    {
        public Type ViewModelType { get; set; }
        public Action<IPageVMBundle> InflateBundleAction { get; set; }
    }

    public interface INavigationManager
    {
        INavigationManager ExternalManager { get; }
        ExtendedPageVM CurrentPageVM { get; }
        object CurrentView { get; }
        int ViewsCount { get; }
        bool HasAnyView { get; }
        object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new();
        void GoBack(Action<IPageVMBundle> inflateBundle = null, bool animated = true);
        void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM;
        void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, bool animated = true);
        void ShowView<T>(NavParams navParameters = NavParams.Push, TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new();
        void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new();
        void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where BACK_TYPE : ExtendedPageVM where NEW_PAGE_TYPE : ExtendedPageVM, new();
        void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new();
        void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.Push, TransitionStyle style = null, bool animated = true);
        void Close(Action<IPageVMBundle> inflateBundle = null);
    }

    public interface IGlobalNavigationManager : INavigationManager
    {
        INavigationManager CurrentManager { get; }
        void ShowDialogView<T>(TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new();
    }

    public enum NotificationResult { Canceled, Confirmed, Rejected }

    public interface INotification<T>
    {
        void Close();
        Task<T> WaitForResult();
    }

    public interface ISimpleInteractions
    {
        INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null);
        INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null);
        INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null);
        INotification<TaskExtensionMethods.Void> ShowFastNotification(string message, string title = null);
    }
}
