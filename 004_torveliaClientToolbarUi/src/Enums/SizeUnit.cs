using System.ComponentModel;

namespace torvelia.Client.ToolbarUi.Enums
{
    /// <summary>Size units; each description is the resource key of its text.</summary>
    public enum SizeUnit
    {
        [Description("Pellemex.Units.BYTES")]
        bytes,
        [Description("Pellemex.Units.kB")]
        kB,
        [Description("Pellemex.Units.MB")]
        MB,
        [Description("Pellemex.Units.GB")]
        GB,
        NA
    }
}
