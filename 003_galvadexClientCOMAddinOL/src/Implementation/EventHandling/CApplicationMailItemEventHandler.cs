/*
 * Mail-item event handler for the item context menu. While Enabled is true, which the constructor
 * sets, ApplicationItemContextMenuDisplay attaches the base class's handlers to the given item.
 * The ItemContextMenuDisplay handler has an empty body.
 */
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.EventHandling
{
 public class CApplicationMailItemEventHandler : CMailItemEvents
 {
  public bool Enabled { get; set; }

  public CApplicationMailItemEventHandler() : base()
  {
   Enabled = true;
  }

  public override EAttachedTo AttachedTo 
  {
   get { return EAttachedTo.ItemContextMenu; }
  }

  public void adxOutlookAppEvents_ItemContextMenuDisplay(object sender, object commandBar, object target)
  {
  }

  internal void ApplicationItemContextMenuDisplay(MailItem olMailItem)
  {
   if (!Enabled) { return; }
   AttachHandlers(olMailItem);
  }

 }
}
