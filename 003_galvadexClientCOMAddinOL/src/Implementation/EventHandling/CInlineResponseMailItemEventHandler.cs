/*
 * Mail-item event handler tagged InlineResponse; it attaches the base class's handlers to its mail
 * item during construction.
 */
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.EventHandling
{
 public class CInlineResponseMailItemEventHandler : CMailItemEvents
 {
  public CInlineResponseMailItemEventHandler( MailItem mailItem)
   : base()
  {
   this.AttachHandlers(mailItem);
  }

  public override EAttachedTo AttachedTo
  {
   get { return EAttachedTo.InlineResponse; }
  }
 }
}
