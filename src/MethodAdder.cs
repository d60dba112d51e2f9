/*
 * Adds a managed delegate to a named Objective-C class as a new method under the given selector.
 * The method is typed as returning void and taking two object arguments after self and the
 * selector.
 */
using System;
using SolmeTix.Extended.Core;
using Foundation;
using UIKit;
using ObjCRuntime;
#nullable enable

namespace SolmeTix.Extended.iOS
{
    public class MethodAdder
    {
        readonly NativeHandle _classHandle;

        public readonly NativeHandle SelectorHandle;

        public MethodAdder(string className, string methodName, Delegate capturedDelegate)
        {
            _classHandle = Class.GetHandle(className);
            SelectorHandle = Selector.GetHandle(methodName);
            ObjectiveCClassHelper.AddMethod(_classHandle, SelectorHandle, capturedDelegate, "v@:@@");
        }
    }
}
