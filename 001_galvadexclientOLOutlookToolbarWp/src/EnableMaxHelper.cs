/*
 * Lets a double-click on a marked element toggle its containing Window between maximized and
 * normal. Setting the attached Enable property to true subscribes a shared static MouseDown
 * handler, and setting it to false removes it. On each double-click the handler first asks
 * IsExcluded about the element under the pointer. It then climbs the visual tree to the first
 * Window and flips its state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    public class EnableMaxHelper
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool),
                typeof(EnableMaxHelper), new PropertyMetadata(false, OnLoaded));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        /// <summary>
        /// Returns the value as a nullable bool; the registered default is false, so an element
        /// with nothing set reads false, not null.
        /// </summary>
        public static bool? GetEnable(DependencyObject element)
        {
            return (bool?)element.GetValue(EnableProperty);
        }

        /// <summary>
        /// This runs as the property-changed callback, so it fires only when the value actually
        /// changes; setting true twice does not attach the handler twice.
        /// </summary>
        private static void OnLoaded(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var element = dependencyObject as UIElement;
            if (element == null || !(dependencyPropertyChangedEventArgs.NewValue is bool))
            {
                return;
            }

            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                element.MouseDown += UIElementOnMouseDown;
            }
            else
            {
                element.MouseDown -= UIElementOnMouseDown;
            }
        }

        private static void UIElementOnMouseDown(object sender, MouseButtonEventArgs mouseEventArgs)
        {
            var uiElement = sender as UIElement;
            var directlyOver = mouseEventArgs.MouseDevice.DirectlyOver;
            if (uiElement == null)
            {
                return;
            }

            if (IsExcluded(directlyOver))
            {
                return;
            }

            // Only the second click of a double-click acts; single clicks pass through unhandled.
            if (mouseEventArgs.ClickCount == 2)
            {
                DependencyObject root = uiElement;
                var i = 0;
                // Climbs visual parents until it reaches a Window; a null parent or 1000 steps
                // ends the search without any change.
                while (!(root is Window))
                {
                    root = VisualTreeHelper.GetParent(root);
                    if (root == null)
                    {
                        return;
                    }
                    i++;
                    if (i == 1000)
                    {
                        return;
                    }
                }

                var win = root as Window;
                if (win.WindowState == WindowState.Maximized)
                { win.WindowState = WindowState.Normal; }
                else
                { win.WindowState = WindowState.Maximized; }
                // Marking the event handled stops outer elements that also have Enable set from
                // toggling the window back.
                mouseEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Looks for the nearest ancestor with a local value within 100 levels (the registered
        /// default false does not count); false means excluded, true stops the search.
        /// </summary>
        private static bool IsExcluded(object element)
        {
            var fe = element as UIElement;
            int i = 0;
            while (fe != null && ((i++) < 100))
            {
                var exclude = fe.ReadLocalValue(EnableProperty) == DependencyProperty.UnsetValue ? null : EnableMaxHelper.GetEnable(fe);
                if (exclude == false)
                {
                    return true;
                }
                if (exclude == true)
                {
                    break;
                }
                fe = VisualTreeHelper.GetParent(fe) as UIElement;

            }


            // These type checks apply to the element under the pointer even when an ancestor's
            // local true value ended the walk above.
            if (element is PasswordBox)
                return true;
            if (element is TextBox)
                return true;
            if (element is ComboBox)
                return true;
            if (element is Button)
                return true;
            return false;
        }
    }

}
