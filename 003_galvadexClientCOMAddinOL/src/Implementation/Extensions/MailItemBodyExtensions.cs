using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    /// <summary>
    /// COlUtils' body and draft-id readers as extension methods (COlUtils is not a static class,
    /// so its own methods can't be).
    /// </summary>
    public static class MailItemBodyExtensions
    {
        /// <summary>
        /// The body in the item's own format: the HTML body for HTML items, else the text body.
        /// </summary>
        public static string GetMailItemBody(this _MailItem mailItem)
        {
            return COlUtils.GetMailItemBody(mailItem);
        }

        public static string GetMailItemBody(this RDOMail mailItem)
        {
            return COlUtils.GetMailItemBody(mailItem);
        }

        public static string GetDraftIDFromUserProp(this _MailItem mailItem)
        {
            return COlUtils.GetDraftIDFromUserProp(mailItem);
        }
    }
}
