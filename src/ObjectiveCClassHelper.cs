using System;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Looks up, replaces and adds method implementations of native classes through the Objective-C
    /// runtime.
    /// </summary>
    public static class ObjectiveCClassHelper
    {
        [DllImport("/usr/lib/libobjc.dylib")]
        static extern IntPtr class_getInstanceMethod(NativeHandle cls, NativeHandle selector);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern IntPtr method_getImplementation(IntPtr method);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern IntPtr method_setImplementation(IntPtr method, IntPtr imp);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern IntPtr imp_implementationWithBlock(ref BlockLiteral block);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern bool class_addMethod(NativeHandle cls, NativeHandle selector, IntPtr imp, string types);

        public static IntPtr GetInstanceMethod(NativeHandle classHandle, NativeHandle selector)
        {
            return class_getInstanceMethod(classHandle, selector);
        }

        public static IntPtr GetMethodImplementation(IntPtr method)
        {
            return method_getImplementation(method);
        }

        /// <summary>
        /// Returns the previous implementation.
        /// </summary>
        public static IntPtr SetMethodImplementation(IntPtr method, IntPtr imp)
        {
            return method_setImplementation(method, imp);
        }

        public static IntPtr ImplementationWithBlock(ref BlockLiteral block)
        {
            return imp_implementationWithBlock(ref block);
        }

        /// <summary>
        /// The delegate is called as a block: its first argument is the block, then self and the
        /// method's arguments. Returns false when the class already has the method.
        /// </summary>
        public static bool AddMethod(NativeHandle classHandle, NativeHandle selector, Delegate capturedDelegate, string types)
        {
            var blockLiteral = new BlockLiteral();
            blockLiteral.SetupBlock(capturedDelegate, null);
            return class_addMethod(classHandle, selector, ImplementationWithBlock(ref blockLiteral), types);
        }
    }
}
