using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation
{
    public static class DialogFilterExtensions
    {
        /// <summary>
        /// A file dialog's filter from rows of a caption followed by extensions:
        /// { "Images", "jpg", "png" } gives "Images|*.jpg;*.png".
        /// </summary>
        public static string AsDialogFilter(this string[][] rows)
        {
            return string.Join("|", rows.Select(r => r[0] + "|" + string.Join(";", r.Skip(1).Select(e => "*." + e))));
        }
    }
}
