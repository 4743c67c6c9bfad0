using System.Windows;
using System.Windows.Controls;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// A PasswordBox whose Password is a dependency property, so it can be bound (two-way by
    /// default). The text lives in memory as a plain string while bound.
    /// </summary>
    public class BindablePasswordBox : Decorator
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(BindablePasswordBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();

        public BindablePasswordBox()
        {
            Child = passwordBox;
            passwordBox.PasswordChanged += (s, e) =>
            {
                // The equality checks here and in OnPasswordChanged end the round trip between
                // the box and the property.
                if (Password != passwordBox.Password)
                {
                    Password = passwordBox.Password;
                }
            };
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var box = ((BindablePasswordBox)dependencyObject).passwordBox;
            var value = (string)e.NewValue ?? string.Empty;
            if (box.Password != value)
            {
                box.Password = value;
            }
        }
    }
}
