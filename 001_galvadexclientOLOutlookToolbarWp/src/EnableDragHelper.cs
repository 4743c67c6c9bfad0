using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Attached property that lets a mouse drag with the left button held move the whole containing
    /// window; setting it to false on a descendant exempts that subtree.
    /// </summary>
    public class EnableDragHelper
    {
        public static readonly DependencyProperty EnableDragProperty =
            DependencyProperty.RegisterAttached("EnableDrag", typeof(bool),
                typeof(EnableDragHelper), new PropertyMetadata(false, OnLoaded));

        public static void SetEnableDrag(DependencyObject element, bool value)
        {
            element.SetValue(EnableDragProperty, value);
        }

        public static bool? GetEnableDrag(DependencyObject element)
        {
            return (bool?)element.GetValue(EnableDragProperty);
        }

        /// <summary>
        /// Runs on every value change, so toggling the property adds or removes the single
        /// MouseMove handler; setting true twice would attach the handler twice.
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
                element.MouseMove += UIElementOnMouseMove;
            }
            else
            {
                element.MouseMove -= UIElementOnMouseMove;
            }
        }

        private static void UIElementOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            UIElement uiElement = sender as UIElement;
            var directlyOver = mouseEventArgs.MouseDevice.DirectlyOver;
            if (uiElement == null)
            {
                return;
            }

            // Checks the element under the mouse rather than the sender, so a drag that starts
            // over a child input control is left to that control.
            if (IsExcluded(directlyOver))
            {
                return;
            }

            if (mouseEventArgs.LeftButton == MouseButtonState.Pressed)
            {
                DependencyObject root = uiElement;
                var i = 0;
                // Walks up the visual tree to the hosting Window; stops at 1000 levels or at a
                // parent-less element, in which case nothing is dragged.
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

                // DragMove is only valid while the left button is down, which the check above
                // ensures.
                if (root is Window win)
                    win.DragMove();
            }
        }

        /// <summary>
        /// Walks up from the hit element, at most 100 levels, to the nearest element with a local
        /// value (the registered default false does not count): false excludes, true ends the
        /// walk, and the control-type tests below still apply either way.
        /// </summary>
        private static bool IsExcluded(object element)
        {
            var fe = element as UIElement;
            int i = 0;
            while (fe != null && ((i++) < 100))
            {
                var exclude = fe.ReadLocalValue(EnableDragProperty) == DependencyProperty.UnsetValue ? null : EnableDragHelper.GetEnableDrag(fe);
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


            // Only the directly hit element is type-tested, so a non-control part inside one of
            // these controls is not excluded by this test.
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
