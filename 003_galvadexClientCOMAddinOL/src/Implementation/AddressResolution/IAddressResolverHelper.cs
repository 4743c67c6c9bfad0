using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    /// <summary>
    /// Reads Outlook address entries for the resolver chain (AddressResolver): the entry of an
    /// address and the sender of a mail item.
    /// </summary>
    public interface IAddressResolverHelper
    {
        AddressEntry GetAddress(string address);

        AddressEntry GetSenderAddress(MailItem mailItem);
    }
}
