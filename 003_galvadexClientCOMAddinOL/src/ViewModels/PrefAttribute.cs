/*
 * Attribute with a value name set through an optional constructor argument, plus key and legacy
 * names set as properties.
 */
using System;

namespace galvadex.Client.COMAddin.OL.ViewModels
{
    public class PrefAttribute : Attribute
    {
        public string ValueName { get; set; }
        public string KeyName { get; set; }
        public string LegacyName { get; set; }

        public PrefAttribute(string valueName = null)
        {
            ValueName = valueName;
        }
    }
}
