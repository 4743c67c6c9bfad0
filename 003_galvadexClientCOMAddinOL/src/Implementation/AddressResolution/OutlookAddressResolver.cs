/*
 * Fills in primary SMTP addresses for unresolved entries, using the Outlook AddressEntry paired
 * with each resolution by position. Exchange entries go through GetExchangeUser, and other entries
 * use their Address. Failing that, the original string is used if it is itself a single valid
 * email address. Cases that stay unresolved are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Implementation;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class OutlookAddressResolver : AddressResolver
    {
        private Logger logger = LogManager.GetCurrentClassLogger();

        public OutlookAddressResolver(IAddressResolverHelper helper, AddressResolver innerResolver)
            : base(helper, innerResolver)
        {

        }

        public override void Resolve(List<Microsoft.Office.Interop.Outlook.AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions)
        {
            using (var c = new CComContainer())
            {
                // Zip pairs the two lists by index and stops at the shorter one, so any
                // resolutions past the last address entry are skipped.
                foreach (var nameResolution in addressEntries.Zip(nameResolutions, (ae, nr) => new { Entry = ae, Resolution = nr }))
                {
                    if (!nameResolution.Resolution.IsResolved)
                    {
                        // Type "EX" marks an Exchange entry, so the Exchange user's
                        // PrimarySmtpAddress is read instead of Address. Because of the
                        // null-conditional, a null entry is not "EX" and falls through to the
                        // original-address check.
                        if (nameResolution.Entry?.Type == "EX")
                        {
                            // Both the entry and the returned Exchange user are registered with
                            // the container, and dynamic dispatch makes the GetExchangeUser call.
                            dynamic exUser = c.Add(((dynamic)c.Add(nameResolution.Entry)).GetExchangeUser());
                            // The null check keeps PrimarySmtpAddress from being read when
                            // GetExchangeUser returns null; an invalid or empty address is
                            // rejected as well.
                            if (exUser != null && CUtils.IsSingleEmailAddressValid(exUser.PrimarySmtpAddress))
                            {
                                nameResolution.Resolution.PrimarySmtpAddress = exUser.PrimarySmtpAddress;
                                LogResolution(nameResolution.Resolution.OriginalAddress, exUser.PrimarySmtpAddress);
                            }
                            else
                            {
                                // The exUser?. keeps this log line from throwing when no Exchange
                                // user came back.
                                logger.Info("Trying to resolve "
                                    + nameResolution.Resolution.OriginalAddress
                                    + " with Outlook returned " + exUser?.PrimarySmtpAddress);
                            }
                        }
                        else if (nameResolution.Entry != null && CUtils.IsSingleEmailAddressValid(nameResolution.Entry.Address))
                        {
                            nameResolution.Resolution.PrimarySmtpAddress = nameResolution.Entry.Address;
                            LogResolution(nameResolution.Resolution.OriginalAddress, nameResolution.Entry.Address);
                        }
                        else if (CUtils.IsSingleEmailAddressValid(nameResolution.Resolution.OriginalAddress))
                        {
                            nameResolution.Resolution.PrimarySmtpAddress = nameResolution.Resolution.OriginalAddress;
                            LogResolution(nameResolution.Resolution.OriginalAddress, nameResolution.Resolution.PrimarySmtpAddress);
                        }
                        else
                        {
                            logger.Info("Trying to resolve " + nameResolution.Resolution.OriginalAddress + " with Outlook failed.");
                        }
                    }
                }
            }
        }
    }
}
