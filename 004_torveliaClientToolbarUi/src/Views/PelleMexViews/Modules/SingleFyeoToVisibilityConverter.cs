/*
 * Specializes the generic converter base for FyeoStatus input and Visibility output, adding no
 * members.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules {
    public class SingleFyeoToVisibilityConverter : UniversalSingleValueConverter<FyeoStatus, System.Windows.Visibility>
    {
      
    }
}
