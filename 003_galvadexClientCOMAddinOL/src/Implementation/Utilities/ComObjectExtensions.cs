using System;
using System.Runtime.InteropServices;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Copies of COM wrappers (RCWs) that can be released independently of the original.
    /// </summary>
    public static class ComObjectExtensions
    {
        /// <summary>
        /// A new wrapper for the same COM object, so releasing the copy (Marshal.ReleaseComObject
        /// in a CComContainer) leaves the original usable. Null and objects that are not COM
        /// wrappers (managed objects) come back as they are.
        /// </summary>
        public static T CopyRCW<T>(this T comObject)
        {
            if (comObject == null || !Marshal.IsComObject(comObject))
            {
                return comObject;
            }

            var unknown = Marshal.GetIUnknownForObject(comObject);
            try
            {
                return (T)Marshal.GetUniqueObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }
}
