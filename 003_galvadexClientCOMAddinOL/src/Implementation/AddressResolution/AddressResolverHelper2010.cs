/*
 * Works like the 2003 helper, except that the sender entry is read straight from the mail item's
 * Sender property through late binding instead of resolving SenderEmailAddress.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class AddressResolverHelper2010 : AddressResolverHelper2003
    {
        public AddressResolverHelper2010(_Application outlookApp) : base(outlookApp){}

        public override AddressEntry GetSenderAddress(MailItem mailItem)
        {
            return ((dynamic)mailItem).Sender;
        }
    }
}
