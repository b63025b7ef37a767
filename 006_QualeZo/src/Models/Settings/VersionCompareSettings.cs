/*
 * A plain option bag for version comparison: one line offset and two sorting flags.
 */
namespace QualeZo.Models.Settings
{
	public class VersionCompareSettings
	{
		public int AllowedLineOffset { get; set; }
		public bool UseNewSortingForVersionCompare { get; set; }

		public bool UseOcrAnglesInSortingForVersionCompare { get; set; }
	}
}
