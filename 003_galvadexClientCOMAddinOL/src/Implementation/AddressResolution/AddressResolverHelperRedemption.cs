/*
 * Turns Outlook mail items and address strings into Outlook AddressEntry objects through a
 * Redemption RDO session that shares Outlook's MAPI session. Each public method attaches a new RDO
 * session to an Outlook NameSpace's MAPIOBJECT and finds an RDO address entry. It then converts
 * that entry back to the Outlook type through GetOutlookAddressEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using galvadex.Client.COMAddin.OL.Implementation;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class AddressResolverHelperRedemption : IAddressResolverHelper
    {
        private Microsoft.Office.Interop.Outlook.Application outlookApp;

        public AddressResolverHelperRedemption(Microsoft.Office.Interop.Outlook.Application outlookApp)
        {
            this.outlookApp = outlookApp;
        }

        public AddressEntry GetSenderAddress(MailItem mailItem)
        {
            using (var c = new CComContainer())
            {
                var rdoSession = c.Add(RedemptionLoader.NewRdoSession());
                var nameSpace = c.Add(mailItem.Session);
                // Assigning the Outlook session's MAPIOBJECT makes the RDO session work on the
                // same logged-on MAPI session as Outlook.
                rdoSession.MAPIOBJECT = ((dynamic)nameSpace).MAPIOBJECT;

                var profiles = new List<string>();

                // needs a first call to the outlook session in order to work
                var pros = c.AddRange(rdoSession.Stores.Cast<RDOStore>());

                foreach (var p in pros)
                {
                    profiles.Add(p.EntryID);
                }

                // Converts the Outlook item to its RDO counterpart so that Redemption's Sender can
                // be read; Type.Missing leaves the optional second argument unset.
                RDOMail rdoMail = c.Add((RDOMail)rdoSession.GetRDOObjectFromOutlookObject(mailItem, Type.Missing));
                var sender = rdoMail.Sender;
                if (sender != null)
                {
                    return GetOutlookAddressEntry(nameSpace, sender);
                }
                return null;
            }
        }

        /// <summary>
        /// First tries a real Outlook AddressEntry looked up by the RDO entry's EntryID. If that
        /// lookup throws for any reason, it returns an Impromptu proxy that exposes the RDO entry
        /// through the AddressEntry interface, so callers get a value either way.
        /// </summary>
        static private AddressEntry GetOutlookAddressEntry(NameSpace nameSpace, RDOAddressEntry addressEntry)
        {
            try
            {
                return ((dynamic)nameSpace).GetAddressEntryFromID(addressEntry.EntryID);
            }
            catch (System.Exception)
            {
                return ImpromptuInterface.Impromptu.ActLike<AddressEntry>(addressEntry);
            }
        }

        public AddressEntry GetAddress(string address)
        {
            if (address == null) return null;
            using (var c = new CComContainer())
            {
                RDOSession rdoSession = RedemptionLoader.NewRdoSession();
                NameSpace nameSpace = c.Add(outlookApp.Session);
                rdoSession.MAPIOBJECT = nameSpace.MAPIOBJECT;
                // ResolveNameEx can match several entries, but only the first is used; when there
                // is none, null is returned.
                RDOAddressEntry sender = rdoSession.AddressBook.ResolveNameEx(address).GetFirst();
                if (sender != null)
                {
                    return GetOutlookAddressEntry(nameSpace, sender);
                }
                return null;
            }
        }
    }
}
