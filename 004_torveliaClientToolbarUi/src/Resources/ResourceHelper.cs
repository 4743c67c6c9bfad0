using System;
using System.IO;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Resources
{
    public static class ResourceHelper
    {
        /// <summary>A resource embedded in the assembly of anchor, by its manifest name; null when absent.</summary>
        public static Stream LoadEmbeddedResource(Type anchor, string name)
        {
            return anchor.Assembly.GetManifestResourceStream(name);
        }

        /// <summary>An entry of a XAML resource dictionary, e.g. ("/Toolbar.Ui;component/Resources/Icons.xaml", "lock-note").</summary>
        public static T Load<T>(string dictionaryUri, string key) where T : class
        {
            var dictionary = new ResourceDictionary { Source = new Uri(dictionaryUri, UriKind.RelativeOrAbsolute) };
            return dictionary[key] as T;
        }
    }
}
