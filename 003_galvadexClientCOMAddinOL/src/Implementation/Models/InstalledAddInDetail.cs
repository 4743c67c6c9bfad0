/*
 * Plain data record for one installed add-in: its name, whether it is enabled, its GUID and its
 * ProgId.
 */
namespace galvadex.Client.COMAddin.OL.Implementation.Models
{
	public class InstalledAddInDetail
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public string Guid { get; set; }
		public string ProgId { get; set; }
	}
}
