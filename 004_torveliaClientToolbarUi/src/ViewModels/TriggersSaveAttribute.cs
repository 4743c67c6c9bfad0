using System;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    /// <summary>
    /// Marks a property whose change triggers a save of the settings
    /// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class TriggersSaveAttribute : Attribute
	{
	}
}
