using System.Drawing;
using System.IO;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class ImageBytesExtensions
    {
        /// <summary>
        /// The image in the bytes (PNG, GIF, JPEG, BMP, ICO ...) as a Bitmap, which ToImageSource
        /// requires; null for null or empty bytes. The bitmap is copied out of the stream, so it
        /// stays valid after the stream is gone. Bytes that are no image throw ArgumentException.
        /// </summary>
        public static Image ToImage(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            using (var stream = new MemoryStream(bytes))
            using (var image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
