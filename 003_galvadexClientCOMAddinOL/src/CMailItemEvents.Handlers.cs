using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL
{
    public abstract partial class CMailItemEvents
    {
        protected partial class MailItemEventsHandlers
        {
            /// <summary>
            /// The item whose events are subscribed; kept so the same object is unsubscribed even
            /// after the holder has let go of it.
            /// </summary>
            private ItemEvents_10_Event subscribedItem;

            /// <summary>
            /// Subscribes the held item's events. A null item, or one without item events, leaves
            /// nothing subscribed.
            /// </summary>
            private void AttachHandlers()
            {
                var events = _currentItem.Value as ItemEvents_10_Event;
                if (events == null)
                {
                    return;
                }

                events.Write += MailItemEvents_Write;
                events.Close += MailItemEvents_Close;
                events.Reply += MailItemEvents_Reply;
                events.ReplyAll += MailItemEvents_ReplyAll;
                events.Forward += MailItemEvents_Forward;
                events.BeforeDelete += MailItemEvents_BeforeDelete;
                events.PropertyChange += MailItemEvts_PropertyChange;
                events.CustomPropertyChange += MailItemEvts_CustomPropertyChange;
                subscribedItem = events;
            }

            private void DetachHandlers()
            {
                var events = subscribedItem;
                if (events == null)
                {
                    return;
                }

                subscribedItem = null;
                events.Write -= MailItemEvents_Write;
                events.Close -= MailItemEvents_Close;
                events.Reply -= MailItemEvents_Reply;
                events.ReplyAll -= MailItemEvents_ReplyAll;
                events.Forward -= MailItemEvents_Forward;
                events.BeforeDelete -= MailItemEvents_BeforeDelete;
                events.PropertyChange -= MailItemEvts_PropertyChange;
                events.CustomPropertyChange -= MailItemEvts_CustomPropertyChange;
            }

            /// <summary>
            /// On the finalizer path (disposing false) Outlook objects are not touched: the events
            /// stay subscribed and the item is not released.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (disposing)
                {
                    DetachHandlers();
                    _currentItem.Dispose();
                }
            }

            /// <summary>
            /// Stops handling the item's events and releases it; isFinal releases every reference
            /// to the item (its last owner).
            /// </summary>
            public void DisposeMailItem(bool isFinal)
            {
                DetachHandlers();
                if (isFinal)
                {
                    _currentItem.DisposeFinal();
                }
                else
                {
                    _currentItem.Dispose();
                }
            }
        }
    }
}
