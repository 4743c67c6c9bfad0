/*
 * Writes a placeholder attachment file to disk, containing localized resource text with the URL
 * substituted and then the attachments manifest, and returns the file's full path.
 */
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using System.IO;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Legacy {
	internal class CAttachments {

		private static string ATTACH_CONTENT { get { return SecMsgResources.Instance[SecMsgAddinResourceKey.Message.PlaceholderContent]; } }


		internal static string CreateBlankEmail2Attach(string sPENurl, string sAttachmentsManifest, string sFolderName, string sFileName, int iType) {

			CfsHelper.CreateFolder(sFolderName, false);

			string sFilePathOnDisk = Path.Combine(sFolderName, sFileName);
			string sAttachContent = string.Format(ATTACH_CONTENT, sPENurl);

			// write the attachment item
			StreamWriter sw = null;
			try {
				// Passing false for append overwrites any existing file of the same name.
				sw = new StreamWriter(sFilePathOnDisk, false);
				sw.WriteLine(string.Format(sAttachContent, sPENurl));

				// write the manifest
				sw.WriteLine(sAttachmentsManifest);

				sw.Flush();
			}
			finally {
				// sw stays null if the constructor throws, so Close is skipped.
				if (sw != null) {
					sw.Close();
				}
			}


			return sFilePathOnDisk;
		}

	}
}
