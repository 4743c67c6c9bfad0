using AddinExpress.MSO;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Item events of an Outlook folder for the module as a whole (AddinModule.itemEvents); the
    /// module releases the connection at shutdown. The events themselves are handled by the
    /// folder listeners (adxOlItemsListEvents, DeletedItemsFolderEventsHandler).
    /// </summary>
    public class adxOlItemEvents : ADXOutlookItemsEvents
    {
        public adxOlItemEvents(ADXAddinModule module) : base(module)
        {
        }
    }
}
