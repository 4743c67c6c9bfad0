using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// The portal's list of file types that may not be attached to a secure message.
    /// </summary>
    public static class RestrictAttachmentUtils
    {
        /// <summary>
        /// The files whose extension is on the portal's list, compared without case and with or
        /// without a leading dot ("exe", ".EXE"). Nothing is forbidden while the restriction is
        /// off or the list is empty.
        /// </summary>
        public static List<string> GetForbiddenFiles(bool isRestrictionEnabled, List<string> restrictedExtensions, List<string> fileNames)
        {
            if (!isRestrictionEnabled || restrictedExtensions == null || fileNames == null)
            {
                return new List<string>();
            }

            var restricted = new HashSet<string>(
                restrictedExtensions.Where(e => !string.IsNullOrWhiteSpace(e)).Select(NormalizeExtension),
                StringComparer.OrdinalIgnoreCase);
            if (restricted.Count == 0)
            {
                return new List<string>();
            }

            return fileNames
                .Where(f => !string.IsNullOrEmpty(f) && restricted.Contains(NormalizeExtension(Path.GetExtension(f))))
                .ToList();
        }

        /// <summary>
        /// HTML for the message box: the explanation, the names of the refused files (without
        /// their folders), one a line, and what to do.
        /// </summary>
        public static string GetRestrictAttachmentPopupMessage(IEnumerable<string> forbiddenFiles)
        {
            var names = (forbiddenFiles ?? Enumerable.Empty<string>())
                .Select(f => HttpUtility.HtmlEncode(Path.GetFileName(f)));
            return SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_CONTENT_PREFIX]
                   + "<br/><br/>" + string.Join("<br/>", names) + "<br/><br/>"
                   + SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_CONTENT_SUFFIX];
        }

        /// <summary>
        /// The files of the list that are not forbidden, in their original order.
        /// </summary>
        public static List<string> RemoveForbiddenFiles(List<string> fileNames, IEnumerable<string> forbiddenFiles)
        {
            if (fileNames == null)
            {
                return new List<string>();
            }
            var forbidden = new HashSet<string>(forbiddenFiles ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return fileNames.Where(f => !forbidden.Contains(f)).ToList();
        }

        private static string NormalizeExtension(string extension)
        {
            return (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
        }
    }
}
