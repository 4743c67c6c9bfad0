/*
 * Converts a GDI+ image into a WPF ImageSource through a native bitmap handle, and declares the
 * GDI call that frees that handle afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class ConversionExtension
    {
        public static ImageSource ToImageSource(this System.Drawing.Image image)
        {
            // The image must be a Bitmap at runtime; any other Image subclass throws
            // InvalidCastException here.
            var bitmap = (System.Drawing.Bitmap)image;
            var bitmapSource = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(bitmapSource, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // Runs whether or not the conversion throws, so the unmanaged handle from
                // GetHbitmap is released on both paths.
                DeleteObject(bitmapSource);
            }
        }

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
