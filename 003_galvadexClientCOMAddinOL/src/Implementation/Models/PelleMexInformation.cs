/*
 * Stores a list of attachment records on an Outlook mail item as JSON in a MAPI property, and
 * reads it back. Save serializes the whole object, writes the string to the property through
 * MapiHelper and then saves the item. Load reads the same property tag and deserializes it. Load
 * returns null when nothing usable is stored.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using torvelia.Client.ToolbarUi.ViewModels;

namespace galvadex.Client.COMAddin.OL.Implementation.Models
{
	public class PelleMexInformation
	{
		public List<PelleMexAttachmentInformation> Attachments { get; set; }

		private JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
		{
			TypeNameHandling = TypeNameHandling.None // Ensure we don't save type info
		};

		public PelleMexInformation()
		{
			Attachments = new List<PelleMexAttachmentInformation>();
		}

		public void Save(_MailItem mailItem)
		{
			var str = Newtonsoft.Json.JsonConvert.SerializeObject(this, jsonSettings);
			MapiHelper.SetMapiProp(mailItem, 0x6800001Fu, str);
			mailItem.Save(); // Save changes to the mail item
		}

		public static PelleMexInformation Load(_MailItem mailItem)
		{
			var str = MapiHelper.GetMapiProp(mailItem, 0x6800001Fu);
			// An empty value or the string "0" is treated as no stored data.
			if (string.IsNullOrEmpty(str) || str == "0")
				return null;
			try
			{
				return Newtonsoft.Json.JsonConvert.DeserializeObject<PelleMexInformation>(str);
			}
			catch (System.Exception)
			{
				// Malformed JSON gives null rather than an exception, so callers handle it the
				// same way as a missing property.
				return null;
			}
		}
	}
}
