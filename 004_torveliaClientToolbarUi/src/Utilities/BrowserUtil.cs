/*
 * Registers the EO.WebBrowser runtime license once per process, then calls the optional Init
 * callback on every call to AddLicenseAndInitialize. Init receives false on the first call and
 * true on later ones, because initialized is set only after the callback has run.
 */
using torvelia.Client.ToolbarUi.Properties;
using System;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Utilities
{
	public static class BrowserUtil
	{
		//--------------------------------------------------------------------------------
		// Properties
		//--------------------------------------------------------------------------------
		#region Properties

		public static Action<bool> Init { get; set; }

		#endregion

		//--------------------------------------------------------------------------------
		// Methods
		//--------------------------------------------------------------------------------
		#region Methods

		private static bool 	initialized = false;
		

		public static void AddLicenseAndInitialize()
		{
			if (!initialized)
			{
				EO.WebBrowser.Runtime.AddLicense(Properties.Resources.EOLicense);
			}

			Init?.Invoke(initialized);

			initialized = true;
		}

		#endregion
	}
}
