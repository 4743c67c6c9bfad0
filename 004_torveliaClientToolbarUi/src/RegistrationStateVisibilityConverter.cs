/*
 * Maps RegistrationState values to Visibility, with all its behavior coming from
 * UniversalSingleValueConverter.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Windows;

namespace torvelia.Client.ToolbarUi
{
    public class RegistrationStateVisibilityConverter : UniversalSingleValueConverter<RegistrationState, Visibility>
    {
    }
}
