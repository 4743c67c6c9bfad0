/*
 * Defines an attached Title property of type object, so any UIElement can carry title content,
 * read and written through the static GetTitle and SetTitle accessors that WPF's attached-property
 * convention requires.
 */
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Utilities
{
	public static class FancyWindowTitle
	{
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(object), typeof(FancyWindowTitle));

        public static void SetTitle(UIElement element, object value) { element.SetValue(TitleProperty, value); }
        public static object GetTitle(UIElement element) { return element.GetValue(TitleProperty); }
	}
}
