/*
 * Switches all WPF rendering in the process to software mode when a runtime preference demands it
 * or the graphics hardware offers no acceleration. Otherwise the render mode is left as it was.
 */
using System.Windows.Interop;
using System.Windows.Media;
using NLog;


namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class WpfRenderingModeSelector
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        public static void SetRenderingMode()
        {
            if (AddinModule.Preferences.RuntimeOps.DisableHardwareRendering)
            {
                logger.Info("Forcing software rendering mode because software rendering mode is set in the registry.");
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
            else if (ForceSoftwareRendering)
            {
                logger.Info("Software rendering mode active. System is not capable of hardware mode.");
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        private static bool ForceSoftwareRendering
        {
            get
            {
                // The rendering tier sits in the high word of Tier. For example, 0x00020000 shifts
                // to 2 and keeps hardware mode, while a result of 0 means no hardware
                // acceleration.
                return ((RenderCapability.Tier >> 16) == 0);
            }
        }
    }
}
