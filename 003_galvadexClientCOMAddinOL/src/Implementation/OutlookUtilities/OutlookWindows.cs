/*
 * Yields every Outlook explorer and then every inspector as plain objects. As an iterator, it
 * fetches both collections only when enumeration starts. It disposes their container when
 * enumeration ends or the enumerator is disposed, and the yielded windows are not added to it.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities
{
    public static class OutlookWindows
    {
        public static IEnumerable<object> AllWindows()
        {
            var app = AddinModule.CurrentInstance.outlookApp;

            using (var cc = new CComContainer())
            {
                var explorers = cc.Add(app.Explorers);
                var inspectors = cc.Add(app.Inspectors);

                foreach (var win in explorers)
                {
                    yield return win;
                }

                foreach (var win in inspectors)
                {
                    yield return win;
                }
            }
        }
    }
}
