/*
 * Fills in primary SMTP addresses for entries that are still unresolved, using
 * MapiHelper.FindCachedSmtpAddress, and leaves already resolved entries untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using galvadex.Client.COMAddin.OL.Implementation;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class CacheAddressResolver : AddressResolver
    {
        public CacheAddressResolver(IAddressResolverHelper helper, AddressResolver innerResolver)
            : base(helper, innerResolver)
        {

        }

        public override void Resolve(List<AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions)
        {
            foreach (var nameResolution in nameResolutions.Where(nr => !nr.IsResolved))
            {
                var primarySmtpAddress = string.Empty;
                // Each lookup passes a one-element array holding only this entry's original
                // address.
                var cachedSmtKAddress = MapiHelper.FindCachedSmtpAddress(new string[] { nameResolution.OriginalAddress });
                primarySmtpAddress = cachedSmtKAddress;

                // An empty result means no match. A non-empty result must still pass IsValidSmtp
                // before it is logged and stored.
                if (primarySmtpAddress != string.Empty && IsValidSmtp(primarySmtpAddress))
                {
                    LogResolution(nameResolution.OriginalAddress, primarySmtpAddress);
                    nameResolution.PrimarySmtpAddress = primarySmtpAddress;
                }
            }
        }
    }
}
