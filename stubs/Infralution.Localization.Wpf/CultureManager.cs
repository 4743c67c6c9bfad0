// Stand-in for Infralution.Localization.Wpf (the WPF localisation library), which no registry
// here serves. Only the member the add-in calls: the user-interface culture.
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static CultureInfo uiCulture;

        /// <summary>
        /// The culture of the user interface. Setting it also makes it the calling thread's UI
        /// culture; until set, that thread culture is returned.
        /// </summary>
        public static CultureInfo UICulture
        {
            get { return uiCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                uiCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }
    }
}
