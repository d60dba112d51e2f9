using System;
using System.Runtime.InteropServices;
using SolmeTix.Extended.Core;
using Foundation;
using ObjCRuntime;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Replaces a native method's implementation with a block, keeping the previous implementation
    /// callable through Original.
    /// </summary>
    public class MethodInjector
    {
        readonly NativeHandle _classHandle;

        /// <summary>
        /// Selector of the original implementation.
        /// </summary>
        public readonly NativeHandle SelectorHandle;

        /// <summary>
        /// Original delegate. Note: it doesn't hold any reference, so you should hold it if you need.
        /// </summary>
        public readonly Delegate Original;

        public MethodInjector(string className, string methodName, Type delegateType, Delegate capturedDelegate)
        {
            _classHandle = Class.GetHandle(className);
            SelectorHandle = Selector.GetHandle(methodName);
            var method = ObjectiveCClassHelper.GetInstanceMethod(_classHandle, SelectorHandle);
            // Hold this original delegate.
            Original = Marshal.GetDelegateForFunctionPointer(ObjectiveCClassHelper.GetMethodImplementation(method), delegateType);
            var blockLiteral = new BlockLiteral();
            // The block wraps capturedDelegate; the caller must keep that delegate alive for as
            // long as the method can be called.
            blockLiteral.SetupBlock(capturedDelegate, null);
            var imp = ObjectiveCClassHelper.ImplementationWithBlock(ref blockLiteral);
            ObjectiveCClassHelper.SetMethodImplementation(method, imp);
        }
    }
}
