// Stand-in for iOS's ObjCRuntime: handles, classes, selectors, blocks and the registrar's dispatch by selector.
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Foundation;

namespace ObjCRuntime;

public readonly struct NativeHandle : IEquatable<NativeHandle>
{
    readonly IntPtr _handle;
    public static readonly NativeHandle Zero = default;
    public NativeHandle(IntPtr handle) { _handle = handle; }
    public static implicit operator IntPtr(NativeHandle h) => h._handle;
    public static implicit operator NativeHandle(IntPtr h) => new(h);
    public static bool operator ==(NativeHandle a, NativeHandle b) => a._handle == b._handle;
    public static bool operator !=(NativeHandle a, NativeHandle b) => a._handle != b._handle;
    public bool Equals(NativeHandle other) => other._handle == _handle;
    public override bool Equals(object o) => o is NativeHandle h && Equals(h);
    public override int GetHashCode() => _handle.GetHashCode();
    public override string ToString() => "0x" + _handle.ToString("x");
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class CategoryAttribute(Type type) : Attribute { public Type Type { get; } = type; }
[AttributeUsage(AttributeTargets.Method)]
public sealed class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type delegateType) { } }
[AttributeUsage(AttributeTargets.Delegate)]
public sealed class MonoNativeFunctionWrapperAttribute : Attribute { }

public class Selector
{
    public Selector(string name) { Name = name; Handle = GetHandle(name); }
    public NativeHandle Handle { get; }
    public string Name { get; }
    public static NativeHandle GetHandle(string name) => Native.sel_registerName(name);
}

public static class Class
{
    public static NativeHandle GetHandle(string name) => Native.objc_getClass(name);
}

[StructLayout(LayoutKind.Sequential)]
public struct BlockLiteral
{
    IntPtr _isa;
    int _flags, _reserved;
    IntPtr _invoke, _descriptor, _context;

    public void SetupBlock(Delegate trampoline, Delegate userDelegate)
    {
        // Exceptions must not cross the native frames, so they are held and rethrown by the caller.
        var wrapped = Runtime.Guard(trampoline);
        _context = GCHandle.ToIntPtr(GCHandle.Alloc(new[] { wrapped, trampoline, userDelegate }));
        _invoke = Marshal.GetFunctionPointerForDelegate(wrapped);
    }
}

static unsafe class Native
{
    const string Lib = "/usr/lib/libobjc.dylib";
    [DllImport(Lib)] public static extern IntPtr sel_registerName(string name);
    [DllImport(Lib)] public static extern IntPtr objc_getClass(string name);
    [DllImport(Lib)] public static extern IntPtr objc_allocateClassPair(IntPtr super, string name, IntPtr extra);
    [DllImport(Lib)] public static extern void objc_registerClassPair(IntPtr cls);
    [DllImport(Lib)] public static extern IntPtr class_getInstanceMethod(IntPtr cls, IntPtr sel);
    [DllImport(Lib)] public static extern IntPtr method_getImplementation(IntPtr method);
    [DllImport(Lib)] public static extern bool class_addMethod(IntPtr cls, IntPtr sel, IntPtr imp, string types);
    [DllImport(Lib)] public static extern IntPtr imp_implementationWithBlock(ref BlockLiteral block);
    [DllImport(Lib)] public static extern void objc_removeAssociatedObjects(IntPtr obj);
}

public static class Runtime
{
    static readonly Dictionary<IntPtr, NSObject> _objects = new();
    static readonly Dictionary<Type, IntPtr> _classes = new();
    static readonly List<(Type Target, MethodInfo Method)> _categories = new();
    static long _next = 0x1000;
    [ThreadStatic] static Exception _pending;

    public static NSObject GetNSObject(NativeHandle handle)
    {
        lock (_objects) return _objects.TryGetValue(handle, out var o) ? o : null;
    }
    public static T GetNSObject<T>(NativeHandle handle) where T : NSObject => GetNSObject(handle) as T;

    internal static IntPtr Add(NSObject o)
    {
        // Handles made here are counters that start above 0x1000 and step by 16. On iOS, a handle
        // is the address of a native object allocated by the Objective-C runtime.
        lock (_objects) { var h = (IntPtr)(_next += 16); _objects[h] = o; return h; }
    }
    internal static void Add(IntPtr h, NSObject o) { lock (_objects) _objects[h] = o; }
    internal static void Remove(IntPtr h)
    {
        lock (_objects) _objects.Remove(h);
        Native.objc_removeAssociatedObjects(h);
    }

    [ModuleInitializer]
    internal static void Initialize()
    {
        // The stub sends the system libobjc path to a libobjc.so next to this assembly. On iOS,
        // the library loads from that path itself.
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) => name == "/usr/lib/libobjc.dylib"
            ? NativeLibrary.Load(Path.Combine(Path.GetDirectoryName(typeof(Runtime).Assembly.Location)!, "libobjc.so"))
            : IntPtr.Zero;
        AppDomain.CurrentDomain.AssemblyLoad += (_, e) => AddCategories(e.LoadedAssembly);
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) AddCategories(a);
        foreach (var t in typeof(Runtime).Assembly.GetTypes().Where(t => typeof(NSObject).IsAssignableFrom(t)))
            ClassOf(t);
    }

    // The registrar: every NSObject type becomes a class of the runtime, with its [Export] methods,
    // those of its categories and the stand-in's own implementations of UIKit's selectors.
    internal static IntPtr ClassOf(Type type)
    {
        lock (_classes)
        {
            if (_classes.TryGetValue(type, out var cls)) return cls;
            var super = type == typeof(NSObject) ? IntPtr.Zero : ClassOf(type.BaseType);
            var name = type.GetCustomAttribute<RegisterAttribute>(false)?.Name
                ?? (type.Assembly == typeof(Runtime).Assembly ? type.Name : type.FullName);
            cls = Native.objc_getClass(name);
            if (cls == IntPtr.Zero)
            {
                cls = Native.objc_allocateClassPair(super, name, 0);
                Native.objc_registerClassPair(cls);
            }
            _classes[type] = cls;
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.GetCustomAttribute<ExportAttribute>() is { } e) AddExport(cls, e.Selector, m);
            foreach (var (_, m) in _categories.Where(c => c.Target == type)) AddExport(cls, m.GetCustomAttribute<ExportAttribute>()!.Selector, m);
            foreach (var sel in UIKit.Defaults.SelectorsOf(type)) unsafe
            {
                delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr> imp = &DefaultImp;
                Native.class_addMethod(cls, Selector.GetHandle(sel), (IntPtr)imp, "v@:");
            }
            return cls;
        }
    }

    static void AddCategories(System.Reflection.Assembly assembly)
    {
        if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(n => n.Name == "iOS")) return;
        foreach (var t in assembly.GetTypes())
            if (t.GetCustomAttribute<CategoryAttribute>() is { } c)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<ExportAttribute>() is { } e)
                    {
                        lock (_classes)
                        {
                            _categories.Add((c.Type, m));
                            if (_classes.TryGetValue(c.Type, out var cls)) AddExport(cls, e.Selector, m);
                        }
                    }
    }

    delegate IntPtr ExportBlock(IntPtr block, IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d);

    static void AddExport(IntPtr cls, string selector, MethodInfo method)
    {
        ExportBlock invoke = (_, self, a, b, c, d) =>
        {
            var args = new[] { a, b, c, d };
            var ps = method.GetParameters();
            var target = GetNSObject(self);
            var values = new object[ps.Length];
            var offset = method.IsStatic ? 1 : 0;
            if (method.IsStatic) values[0] = target;
            for (var i = offset; i < ps.Length; i++) values[i] = FromNative(args[i - offset], ps[i].ParameterType);
            var result = method.Invoke(method.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, values, null);
            return result switch
            {
                null => IntPtr.Zero,
                bool v => v ? 1 : 0,
                NSObject o => o.Handle,
                Enum e => (IntPtr)Convert.ToInt64(e),
                _ => (IntPtr)Convert.ToInt64(result),
            };
        };
        var block = new BlockLiteral();
        block.SetupBlock(invoke, null);
        // Each exported method is registered with the type encoding v@: whatever its parameters
        // and return type are, and its block reads at most four arguments. The iOS registrar
        // encodes each method's actual signature.
        Native.class_addMethod(cls, Selector.GetHandle(selector), Native.imp_implementationWithBlock(ref block), "v@:");
    }

    static object FromNative(IntPtr value, Type type)
    {
        if (typeof(NSObject).IsAssignableFrom(type) || type.IsInterface) return GetNSObject(value);
        if (type == typeof(bool)) return (value & 0xff) != 0;
        if (type == typeof(nint)) return (nint)value;
        if (type.IsEnum) return Enum.ToObject(type, (long)value);
        return Convert.ChangeType((long)value, type);
    }

    [UnmanagedCallersOnly]
    static IntPtr DefaultImp(IntPtr self, IntPtr sel, IntPtr a, IntPtr b)
    {
        try { return UIKit.Defaults.Run(GetNSObject(self), Marshal.PtrToStringUTF8(sel), a, b); }
        catch (Exception e) { _pending ??= e; return IntPtr.Zero; }
    }

    internal static Delegate Guard(Delegate d)
    {
        var ps = d.Method.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        var call = Expression.Invoke(Expression.Constant(d), ps);
        var ex = Expression.Parameter(typeof(Exception));
        var hold = Expression.Call(typeof(Runtime).GetMethod(nameof(Hold), BindingFlags.NonPublic | BindingFlags.Static)!, ex);
        var body = Expression.TryCatch(call, Expression.Catch(ex, Expression.Block(hold, Expression.Default(call.Type))));
        return Expression.Lambda(d.GetType(), body, ps).Compile();
    }
    static void Hold(Exception e) => _pending ??= e;

    internal static IntPtr Implementation(IntPtr cls, string selector)
        => Native.method_getImplementation(Native.class_getInstanceMethod(cls, Selector.GetHandle(selector)));

    /// Calls the current implementation of a selector on the given class (a base call), or on the object's own class.
    internal static unsafe IntPtr Send(NSObject self, string selector, IntPtr a = 0, IntPtr b = 0, Type declaringClass = null)
    {
        var imp = Implementation(ClassOf(declaringClass ?? self.GetType()), selector);
        // An unrecognized selector throws a managed ObjCException here. In Objective-C, the
        // runtime raises NSInvalidArgumentException as a native exception.
        if (imp == IntPtr.Zero) throw new ObjCException("unrecognized selector sent to instance: " + selector);
        var result = ((delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>)imp)(self.Handle, Selector.GetHandle(selector), a, b, 0, 0);
        var pending = _pending;
        _pending = null;
        if (pending != null) ExceptionDispatchInfoThrow(pending);
        return result;
    }
    static void ExceptionDispatchInfoThrow(Exception e) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();

    internal static bool RespondsTo(NSObject self, string selector) => self != null && Implementation(ClassOf(self.GetType()), selector) != IntPtr.Zero;
}

public class ObjCException(string message) : Exception(message) { }
