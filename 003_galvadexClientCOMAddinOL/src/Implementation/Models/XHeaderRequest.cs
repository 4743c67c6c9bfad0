/*
 * Property bag describing a requested message action. It holds the action, message and portal ids,
 * a pre-create task id, the portal user, a sync-sent string, and optional permissions to save and
 * to change content. Most fields are nullable so that they can be left unset.
 */
using AddinExpress.MSO;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.Models
{
	public class XHeaderRequest
	{
		public MessageActionEnum? Action { get; set; }
		public Guid? MessageId { get; set; }
		public string PreCreateTaskId { get; set; }
		public Guid? PortalId { get; set; }
		public string PortalUser { get; set; }
		public string SyncSent { get; set; }
		public bool? AllowSave { get; set; }
		public bool? AllowContentChanges { get; set; }
	}
}
