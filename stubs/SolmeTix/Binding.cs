// Stand-in for the SolmeTix framework: the binding engine that joins views to frames through the
// registered binding controllers.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Foundation;
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RunsBeforeAllAttribute : Attribute { }

    // A controller class marked with it is not bound to a view model when its view loads.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IgnoreBindingInjectAttribute : Attribute { }

    public interface IBindingController
    {
        bool Fits(object view, object frame);
        bool TryBind(object view, object frame);
        void UnbindIfNeeded();
    }

    public abstract class BindingController<TView, TFrame> : IBindingController where TView : class
    {
        readonly List<Action> _whenUnbind = new();
        CancellationTokenSource _tokenSource;

        protected TView View { get; private set; }
        protected TFrame Frame { get; private set; }
        protected virtual bool CanBind => true;
        protected virtual bool NeedUnbind => true;

        public virtual bool Fits(object view, object frame) => view is TView && frame is TFrame;

        bool IBindingController.TryBind(object view, object frame)
        {
            View = (TView)view;
            Frame = (TFrame)frame;
            if (!CanBind) return false;
            Bind();
            return true;
        }

        void IBindingController.UnbindIfNeeded() { if (NeedUnbind) Unbind(); }

        protected abstract void Bind();

        protected virtual void Unbind()
        {
            foreach (var action in _whenUnbind.ToArray()) action();
            _whenUnbind.Clear();
        }

        protected void RunWhenUnbind(Action action) => _whenUnbind.Add(action);

        // Cancels the token given before and gives a new one, cancelled on unbind too.
        protected CancellationToken RecreateToken()
        {
            var old = _tokenSource;
            _tokenSource = new CancellationTokenSource();
            if (old == null) RunWhenUnbind(() => _tokenSource.Cancel());
            old?.Cancel();
            return _tokenSource.Token;
        }

        protected void SubscribeOnPropertyChanged(object frame, string propertyName, Action handler)
            => SubscribeOnPropertyChanged(frame, name => { if (name == propertyName) handler(); });

        protected void SubscribeOnPropertyChanged(object frame, Action<string> handler)
        {
            if (frame is not INotifyPropertyChanged source) return;
            PropertyChangedEventHandler h = (_, e) => handler(e.PropertyName);
            source.PropertyChanged += h;
            RunWhenUnbind(() => source.PropertyChanged -= h);
        }

        protected void SubscribeOnDataSourceChanged(IListFrame frame, Action handler)
        {
            frame.DataSourceChanged += handler;
            RunWhenUnbind(() => frame.DataSourceChanged -= handler);
        }

        protected void Publish<T>(T message) => GlobalMessageBus.Publish(message);
    }

    public abstract class FrameController<TFrame> : BindingController<object, TFrame> { }

    // Creates the extension B, makes it the frame's T for As<T>() and cleans it up on unbind.
    public abstract class ExtendController<TView, T, B> : BindingController<TView, IExtendableVM>
        where TView : class where T : class where B : T, IExtention, new()
    {
        protected ExtendController(bool isLazy = false) { }
        protected B Extention { get; private set; }

        protected override void Bind()
        {
            Extention = new B();
            Frame.ExtendBy<T>(Extention);
            OnExtended();
        }

        protected abstract void OnExtended();

        protected override void Unbind()
        {
            Extention.CleanUp();
            base.Unbind();
        }
    }

    public static class FrameBinder
    {
        sealed class Binding(object frame, List<IBindingController> controllers)
        {
            public readonly object Frame = frame;
            public readonly List<IBindingController> Controllers = controllers;
        }

        static readonly List<Func<IBindingController>> _factories = new();
        static readonly ConditionalWeakTable<object, Binding> _bindings = new();
        static readonly Dictionary<object, List<object>> _views = new(ReferenceEqualityComparer.Instance);

        internal static void Register(Func<IBindingController> factory) => _factories.Add(factory);

        // Every registered controller that fits the view and frame binds, [RunsBeforeAll] ones first.
        public static void Bind(object view, object frame)
        {
            if (IsViewBinded(view)) Unbind(view);
            var fitting = _factories.Select(f => f()).Where(c => c.Fits(view, frame))
                .OrderBy(c => c.GetType().IsDefined(typeof(RunsBeforeAllAttribute), true) ? 0 : 1).ToList();
            var binding = new Binding(frame, new List<IBindingController>());
            _bindings.AddOrUpdate(view, binding);
            if (frame != null)
            {
                if (!_views.TryGetValue(frame, out var views)) _views[frame] = views = new();
                views.Add(view);
            }
            foreach (var c in fitting) if (c.TryBind(view, frame)) binding.Controllers.Add(c);
        }

        public static void Unbind(object view)
        {
            if (!_bindings.TryGetValue(view, out var binding)) return;
            _bindings.Remove(view);
            if (binding.Frame != null && _views.TryGetValue(binding.Frame, out var views))
            {
                views.Remove(view);
                if (views.Count == 0) _views.Remove(binding.Frame);
            }
            for (var i = binding.Controllers.Count - 1; i >= 0; i--) binding.Controllers[i].UnbindIfNeeded();
        }

        public static bool IsViewBinded(object view) => _bindings.TryGetValue(view, out _);
        public static object GetBindedFrame(object view) => _bindings.TryGetValue(view, out var b) ? b.Frame : null;
        public static object[] GetBindedViews(object frame) => frame != null && _views.TryGetValue(frame, out var v) ? v.ToArray() : [];
    }

    public static class BindingExtensions
    {
        public static void Bind(this NSObject view, object frame) => FrameBinder.Bind(view, frame);
        public static void Unbind(this NSObject view) => FrameBinder.Unbind(view);
        public static void BindFrame(this NSObject view, object frame) => FrameBinder.Bind(view, frame);
        public static void UnbindFrame(this NSObject view) => FrameBinder.Unbind(view);
        public static bool IsViewBinded(this NSObject view) => FrameBinder.IsViewBinded(view);
        public static object GetBindedFrame(this NSObject view) => FrameBinder.GetBindedFrame(view);

        // Unbinds the controller, and with views also every bound view of its loaded view tree.
        public static void UnbindFrameAndViews(this UIViewController controller, bool views)
        {
            FrameBinder.Unbind(controller);
            if (views && controller.IsViewLoaded) UnbindTree(controller.View);
        }

        static void UnbindTree(UIView view)
        {
            foreach (var subview in view.Subviews) UnbindTree(subview);
            FrameBinder.Unbind(view);
        }
    }
}
