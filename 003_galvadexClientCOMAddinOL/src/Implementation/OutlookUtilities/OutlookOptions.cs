/*
 * Reads a fixed set of Outlook settings from the current user's registry into nullable int
 * properties. GetOptions uses Fasterflect to find every public instance property marked with
 * OutlookOptionAttribute. For each one it reads the attribute's ValueName under
 * Software\Microsoft\Office\{version}.0\{BaseKey}. A property stays null when its key or value is
 * absent or reading it throws.
 */
using System;
using Fasterflect;
using Microsoft.Win32;

namespace galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities
{
    public class OutlookOptions
    {
        private static RegistryKey GetBase()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
        }

        public static OutlookOptions GetOptions(int hostVersion)
        {
            var ret = new OutlookOptions();

            var user = GetBase();

            foreach (var prop 
                in typeof(OutlookOptions).PropertiesWith(Flags.InstancePublic, typeof(OutlookOptionAttribute)))
            {
                // Errors are swallowed per property, so a value that cannot be assigned, such as a
                // string where an int? is expected, leaves only that property null.
                try
                {
                    var att = prop.Attribute<OutlookOptionAttribute>();

                    // With hostVersion 16 and the default BaseKey this opens
                    // Software\Microsoft\Office\16.0\Outlook\Options\Mail.
                    var key = user.OpenSubKey($@"Software\Microsoft\Office\{hostVersion}.0")?
                        .OpenSubKey(att.BaseKey);

                    var value = key?.GetValue(att.ValueName);

                    if (value != null)
                    {
                        prop.SetValue(ret, value);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            return ret;
        }

        [OutlookOption(ValueName = "Send Mail Immediately")]
        public int? SendMailImmediately { get; private set; }

        [OutlookOption(ValueName = "message rtf format")]
        public int? RtfFormat { get; private set; }

        [OutlookOption(ValueName = "close orig", BaseKey = @"Outlook\Preferences")]
        public int? CloseOriginalWhenReplyOrForward { get; private set; }

        [OutlookOption(ValueName = "autosavetime", BaseKey = @"Common\mailsettings")]
        public int? AutoSaveEveryXMinutes { get; private set; }

        [OutlookOption(ValueName = "replystyle", BaseKey = @"Outlook\Preferences")]
        public int? ReplyStyle { get; private set; }

        [OutlookOption(ValueName = "disablereadingpanecompose", BaseKey = @"Outlook\Message")]
        public int? DisableInlineCompose { get; private set; }

        [OutlookOption(ValueName = "disablereadingpane", BaseKey = @"Outlook\Options")]
        public int? DisableReadingPane { get; private set; }
    }

    class OutlookOptionAttribute : Attribute
    {
        public string BaseKey { get; set; }

        public string ValueName { get; set; }

        public OutlookOptionAttribute()
        {
            // Properties whose attribute sets no BaseKey fall under Outlook\Options\Mail.
            BaseKey = @"Outlook\Options\Mail";
        }
    }
}
