/*
 * Defines a string-typed attached SubTitle property with the static accessors WPF expects.
 * GetSubTitle casts with as, so it returns null when nothing has been set.
 */
using System.Windows;

namespace torvelia.Client.ToolbarUi.Utilities {
	public class SubTitleHelper : DependencyObject {
		public static readonly DependencyProperty SubTitleProperty = DependencyProperty.RegisterAttached("SubTitle", typeof(string), typeof(SubTitleHelper));

        public static void SetSubTitle(UIElement element, string value)
		{
			element.SetValue(SubTitleProperty, value);
		}

		public static string GetSubTitle(UIElement element)
		{
			return element.GetValue(SubTitleProperty) as string;
		}
	}
}
