/*
 * Turns an address string into an Outlook AddressEntry by adding the address as a recipient on a
 * temporary mail item, saving that item and letting Outlook resolve the recipient. The item is
 * then passed to TerminateBySubject whether or not resolution worked. GetSenderAddress sends the
 * mail item's SenderEmailAddress down the same path.
 */
using System;
using NLog;
using Microsoft.Office.Interop.Outlook;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using RecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class AddressResolverHelper2003 : IAddressResolverHelper
    {
        private _Application outlookApp;
        static private readonly Logger logger = LogManager.GetCurrentClassLogger();

        private System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create();
        public AddressResolverHelper2003(_Application outlookApp)
        {
            this.outlookApp = outlookApp;
        }


        public virtual AddressEntry GetSenderAddress(MailItem mailItem)
        {
            var address = mailItem.SenderEmailAddress;
            return GetAddress(address);
        }


        /// <summary>
        /// Returns null for a null or empty address, for a recipient Outlook cannot resolve, and
        /// after logging any exception. A resolved entry has its Type set to "EX" before it is
        /// returned.
        /// </summary>
        public virtual AddressEntry GetAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;

            using (var c = new CComContainer())
            {
                MailItem tmp = null;
                try
                {
                    tmp = c.Add((MailItem)outlookApp.CreateItem(OlItemType.olMailItem));
                    // The suffix comes from GetRandomNumber(random, 999), so it lies in 1 to 998
                    // and is padded with zeros, e.g. 7 gives "Temporary PortalUser-007".
                    tmp.Subject = string.Format("Temporary PortalUser-{0:000}", GetRandomNumber(random, 999));
                    Recipients recipients = c.Add(tmp.Recipients);
                    Recipient recipient = c.Add(recipients.Add(address));
                    tmp.Save();
                    if (recipient.Resolve() == false)
                        return null;
                    var addressEntry = recipient.AddressEntry;
                    addressEntry.Type = "EX";
                    return addressEntry;
                }
                catch (System.Exception e)
                {
                    logger.Debug(e, string.Format("Unable to get AddressEntry for '{0}'.", address));
                    return null;
                }
                finally
                {
                    if (tmp != null)
                    {
                        tmp.TerminateBySubject();
                    }
                }
            }
        }

        /// <summary>
        /// Reads four random bytes as an Int32, drops a minus sign and takes the remainder by
        /// maxValue, drawing again when that remainder is 0. For example, 1500 with maxValue 999
        /// gives 501. maxValue must be at least 2.
        /// </summary>
        private int GetRandomNumber(System.Security.Cryptography.RandomNumberGenerator rng, int maxValue = 0)
        {
            var data = new byte[4]; // enough for int32
            rng.GetBytes(data);
            var value = BitConverter.ToInt32(data, 0);
            if (value < 0) value = -value; // avoid negatives
            var result = value % maxValue;
            return result != 0 ? result : GetRandomNumber(rng, maxValue);
        }
    }
}
