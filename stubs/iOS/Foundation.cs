// Stand-in for iOS's Foundation: NSObject with its handle table, strings, values, collections,
// the main thread, notifications and the main bundle read from the app's base directory.
using System.Collections;
using System.Collections.Concurrent;
using ObjCRuntime;

namespace Foundation;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ExportAttribute(string selector) : Attribute { public string Selector { get; } = selector; }
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute(string name) : Attribute { public string Name { get; } = name; }

public sealed class NSObjectFlag { }

public class NSObject : IDisposable
{
    public NSObject() { Handle = Runtime.Add(this); }
    protected NSObject(NSObjectFlag flag) : this() { }
    protected internal NSObject(NativeHandle handle) { Handle = handle; Runtime.Add(handle, this); }
    protected NSObject(NativeHandle handle, bool alloced) : this(handle) { }

    public NativeHandle Handle { get; private set; }

    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing)
    {
        if (Handle == NativeHandle.Zero) return;
        Runtime.Remove(Handle);
        Handle = NativeHandle.Zero;
    }

    public bool RespondsToSelector(Selector sel) => Runtime.RespondsTo(this, sel.Name);

    // Keys that name no property go to setValue:forUndefinedKey:, as key-value coding does.
    public virtual void SetValueForKey(NSObject value, NSString key)
    {
        // Keys are matched against .NET property names through reflection. Key-value coding on iOS
        // matches them against Objective-C names.
        var property = GetType().GetProperty(key.ToString());
        if (property != null && property.CanWrite) { property.SetValue(this, value); return; }
        Runtime.Send(this, "setValue:forUndefinedKey:", value?.Handle ?? IntPtr.Zero, key.Handle);
    }

    public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);
    public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
}

// The one main thread: started with the first UIApplication, running queued actions in order.
static class MainLoop
{
    static readonly BlockingCollection<Action> _queue = new();
    internal static Thread Thread;

    internal static void Start()
    {
        if (Thread != null) return;
        Thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("Unhandled on the main thread: " + e); }
            }
        }) { IsBackground = true, Name = "Main" };
        Thread.Start();
    }

    internal static void Post(Action action) => _queue.Add(action);

    internal static void Invoke(Action action)
    {
        if (Thread.CurrentThread == Thread) { action(); return; }
        Exception error = null;
        using var done = new ManualResetEventSlim();
        _queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
        done.Wait();
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
    }

    sealed class Context : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
    }
}

public class NSThread : NSObject
{
    public static bool IsMain => Thread.CurrentThread == MainLoop.Thread;
    public static NSThread MainThread { get; } = new();
    /// <summary>
    /// Does nothing. On iOS, cancelling marks the thread as cancelled, so its IsCancelled then
    /// reports true.
    /// </summary>
    public void Cancel() { }
}

public class NSString : NSObject
{
    readonly string _value;
    public NSString(string value) { _value = value; }
    public override string ToString() => _value;
    public static implicit operator string(NSString s) => s?._value;
    // isEqual: of NSString compares the text.
    public override bool Equals(object obj) => obj is NSString s && s._value == _value;
    public override int GetHashCode() => _value?.GetHashCode() ?? 0;
}

public class NSNumber : NSValue
{
    readonly double _value;
    public NSNumber(double value) : base(null) { _value = value; }
    public float FloatValue => (float)_value;
    public nfloat NFloatValue => (nfloat)_value;
    public static NSNumber FromBoolean(bool value) => new(value ? 1 : 0);
}

public class NSValue : NSObject
{
    readonly object _value;
    protected NSValue(object value) { _value = value; }
    public static NSValue FromUIEdgeInsets(UIKit.UIEdgeInsets insets) => new(insets);
    public static NSValue FromCGRect(CoreGraphics.CGRect rect) => new(rect);
    public UIKit.UIEdgeInsets UIEdgeInsetsValue => (UIKit.UIEdgeInsets)_value;
    public CoreGraphics.CGRect CGRectValue => (CoreGraphics.CGRect)_value;
}

public class NSArray : NSObject
{
    readonly NSObject[] _items;
    public NSArray(params NSObject[] items) { _items = items; }
    public nuint Count => (nuint)_items.Length;
    public NativeHandle ValueAt(nuint index) => _items[index].Handle;
    public T GetItem<T>(nuint index) where T : NSObject => (T)_items[index];
}

public class NSSet<T> : NSObject, IEnumerable<T> where T : NSObject
{
    readonly T[] _items;
    public NSSet(params T[] items) { _items = items; }
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
{
    protected readonly Dictionary<NSObject, NSObject> Items = new();
    public NSDictionary() { }
    public NSDictionary(NSObject key, NSObject value) { Items[key] = value; }
    /// <summary>
    /// Keys match by their ToString text, not by isEqual: and hash as on iOS, so keys of different
    /// types with the same text find the same value. A key that matches nothing gives null.
    /// </summary>
    public NSObject this[NSObject key] => Items.FirstOrDefault(p => p.Key.ToString() == key.ToString()).Value;
    public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class NSIndexPath : NSObject
{
    public nint Section { get; private init; }
    public nint Row { get; private init; }
    public nint Item => Row;
    public static NSIndexPath FromRowSection(nint row, nint section) => new() { Row = row, Section = section };
    public static NSIndexPath FromItemSection(nint item, nint section) => FromRowSection(item, section);
}

public class NSUrl : NSObject
{
    public NSUrl(string url) { AbsoluteString = url; }
    public string AbsoluteString { get; }
}

public class NSUserActivity : NSObject
{
    public NSUserActivity(string activityType) { ActivityType = activityType; }
    public string ActivityType { get; }
}

public class NSCoder : NSObject { }

public class NSNotification : NSObject
{
    internal NSNotification(string name, NSObject obj, NSDictionary userInfo) { Name = name; Object = obj; UserInfo = userInfo; }
    public string Name { get; }
    public NSObject Object { get; }
    public NSDictionary UserInfo { get; }
}

public class NSNotificationEventArgs : EventArgs
{
    public NSNotificationEventArgs(NSNotification notification) { Notification = notification; }
    public NSNotification Notification { get; }
}

public class NSNotificationCenter : NSObject
{
    public static NSNotificationCenter DefaultCenter { get; } = new();
    readonly List<Observer> _observers = new();

    sealed class Observer(NSNotificationCenter center, string name, NSObject obj, Action<NSNotification> handler) : NSObject
    {
        public readonly string Name = name;
        public readonly NSObject Object = obj;
        public readonly Action<NSNotification> Handler = handler;
        protected override void Dispose(bool disposing) { center.RemoveObserver(this); base.Dispose(disposing); }
    }

    public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
    {
        var observer = new Observer(this, aName, fromObject, notify);
        lock (_observers) _observers.Add(observer);
        return observer;
    }

    public void RemoveObserver(NSObject observer) { lock (_observers) _observers.Remove(observer as Observer); }

    public void PostNotificationName(string name, NSObject obj, NSDictionary userInfo = null)
    {
        var notification = new NSNotification(name, obj, userInfo);
        Observer[] matching;
        lock (_observers) matching = _observers.Where(o => o.Name == name && (o.Object == null || o.Object == obj)).ToArray();
        foreach (var o in matching) o.Handler(notification);
    }
}

// The main bundle is the app's base directory: a nib X is X.nib and a storyboard X is X.storyboard,
// each holding the full name of the class to create.
public class NSBundle : NSObject
{
    public static NSBundle MainBundle { get; } = new();
    public string BundlePath => AppContext.BaseDirectory;

    public string[] PathsForResources(string fileType)
        => Directory.GetFiles(BundlePath, "*" + (fileType.StartsWith('.') ? fileType : "." + fileType));

    /// <summary>
    /// Returns null when no such nib file exists and ignores owner and options. On iOS, loading a
    /// nib that cannot be found throws, and the nib's outlets are connected to the owner.
    /// </summary>
    public NSArray LoadNib(string nibName, NSObject owner, NSDictionary options)
    {
        var path = Path.Combine(BundlePath, nibName + ".nib");
        return File.Exists(path) ? new NSArray(CreateNamed(path)) : null;
    }

    internal static NSObject CreateNamed(string path)
    {
        var name = File.ReadAllText(path).Trim();
        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new ObjCException("Unknown class " + name + " in " + Path.GetFileName(path));
        return (NSObject)Activator.CreateInstance(type);
    }

    /// <summary>
    /// No strings table is read. On iOS the key is looked up in the table first, and the value, or
    /// the key when the value is empty, is returned only when the key is missing.
    /// </summary>
    public string GetLocalizedString(string key, string value = null, string table = null) => string.IsNullOrEmpty(value) ? key : value;
}
