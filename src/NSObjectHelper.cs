/*
 * Attaches managed and native objects to Objective-C objects through the runtime's
 * associated-object calls. Every get and set turns its key text into one cached NSString handle,
 * so the same text always reaches the same association. Values that are not NSObjects go through
 * NSObjectWrapper, which holds the managed reference inside a native object the runtime can
 * retain.
 */
using System;
using System.Collections.Generic;
using ObjCRuntime;
using Foundation;
using System.Runtime.InteropServices;
namespace SolmeTix.Extended.iOS
{
    public static class NSObjectHelper
    {
        enum AssociationPolicy
        {
            ASSIGN = 0,
            RETAIN_NONATOMIC = 1,
            COPY_NONATOMIC = 3,
            RETAIN = 01401,
            COPY = 01403
        }

        /// <summary>
        /// The runtime compares keys by pointer, so each string must always map to the same handle;
        /// the key objects are kept alive here so that handle is never freed and reused.
        /// </summary>
        static readonly Dictionary<string, NSString> _keys = new Dictionary<string, NSString>();

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern void objc_setAssociatedObject(NativeHandle obj, NativeHandle key, NativeHandle value, AssociationPolicy policy);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern NativeHandle objc_getAssociatedObject(NativeHandle obj, NativeHandle key);

        public static T? GetAssociatedObject<T>(this NSObject @object, NSString key) where T : NSObject
        {
            return objc_getAssociatedObject(@object.Handle, GetKeyHandle(key)).Cast<T>();
        }

        /// <summary>
        /// The first NSString seen for a text becomes its key and is kept in the cache.
        /// </summary>
        public static void SetAssociatedObject(this NSObject @object, NSString key, NSObject value)
        {
            // The runtime retains the value nonatomically for as long as the association lasts.
            objc_setAssociatedObject(@object.Handle, GetKeyHandle(key), value.Handle, AssociationPolicy.RETAIN_NONATOMIC);
        }

        public static T? GetAssociatedObject<T>(this NSObject @object, string key) where T : NSObject
        {
            return objc_getAssociatedObject(@object.Handle, GetKeyHandle(key)).Cast<T>();
        }

        public static T? GetWrappedAssociatedObject<T>(this NSObject @object, string key)
        {
            // Returns default when nothing is stored or the wrapper holds null; a stored object of
            // another type makes the cast throw.
            var target = objc_getAssociatedObject(@object.Handle, GetKeyHandle(key)).Cast<NSObjectWrapper>()?.Object;
            if (target == null)
            {
                return default;
            }
            return (T)target;
        }

        public static void SetAssociatedObject(this NSObject @object, string key, NSObject? value)
        {
            // Setting a zero handle removes the association for this key.
            if (value == null)
            {
                objc_setAssociatedObject(@object.Handle, GetKeyHandle(key), NativeHandle.Zero, AssociationPolicy.RETAIN_NONATOMIC);
                return;
            }
            objc_setAssociatedObject(@object.Handle, GetKeyHandle(key), value.Handle, AssociationPolicy.RETAIN_NONATOMIC);
        }

        /// <summary>
        /// Each call creates a fresh wrapper around obj; a null obj clears the association instead.
        /// </summary>
        public static void SetWrappedAssociatedObject(this NSObject @object, string key, object? obj)
        {
            if (obj == null)
            {
                objc_setAssociatedObject(@object.Handle, GetKeyHandle(key), NativeHandle.Zero, AssociationPolicy.RETAIN_NONATOMIC);
                return;
            }
            objc_setAssociatedObject(@object.Handle, GetKeyHandle(key), NSObjectWrapper.Wrap(obj).Handle, AssociationPolicy.RETAIN_NONATOMIC);
        }

        static NativeHandle GetKeyHandle(NSString key)
        {
            // Keys are looked up by text, not by NSString identity, so a second NSString with
            // equal text gets the first one's handle.
            if (_keys.TryGetValue(key.ToString(), out var strKey))
            {
                return strKey.Handle;
            }
            _keys[key.ToString()] = key;
            return key.Handle;
        }

        static NativeHandle GetKeyHandle(string key)
        {
            if (_keys.TryGetValue(key, out var strKey))
            {
                return strKey.Handle;
            }
            // The NSString created here stays in the cache, so its handle remains valid for later
            // lookups.
            var newKey = new NSString(key);
            _keys[key] = newKey;
            return newKey.Handle;
        }
    }

    /// <summary>
    /// Registered with the Objective-C runtime under this name, so an instance can be stored as an
    /// associated object.
    /// </summary>
    [Register("NSObjectWrapper")]
    public sealed class NSObjectWrapper : NSObject
    {
        public readonly object? Object;

        public NSObjectWrapper() {

        }

        public NSObjectWrapper(object? obj) {
            Object = obj;
        }

        /// <summary>
        /// The flag and handle constructors let the runtime build a managed peer for an existing
        /// native object; Object stays null in those.
        /// </summary>
        public NSObjectWrapper(NSObjectFlag x) : base(x)
        {
        }

        public NSObjectWrapper(NativeHandle handle) : base(handle)
        {
        }

        public NSObjectWrapper(NativeHandle handle, bool alloced) : base(handle, alloced)
        {
        }

        public static NSObjectWrapper Wrap(object? obj)
        {
            return new NSObjectWrapper(obj);
        }
    }
}
