/*
 * Turns native object handles into managed NSObject instances. OfType returns null for a zero
 * handle or for an object that is not a T.
 */
using ObjCRuntime;
using Foundation;
namespace SolmeTix.Extended.iOS
{
    public static class NSObjectExtentionMethods
    {
        public static T? OfType<T>(this NativeHandle self) where T : NSObject
        {
            if (self == NativeHandle.Zero)
            {
                return null;
            }
            return Runtime.GetNSObject(self) as T;
        }

        public static T? Cast<T>(this NativeHandle self) where T : NSObject
        {
            return Runtime.GetNSObject<T>(self);
        }
    }
}
