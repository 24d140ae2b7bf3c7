/*
 * Two flags, in range or out of range and configured or not, combined into four list-item states.
 */
namespace ZendaTra.Core
{
	public enum DeviceViewItemState
	{
		InRangeWithConfiguration,
		OutOfRangeWithConfiguration,
		InRangeWithoutConfiguration,
		OutOfRangeWithoutConfiguration,
	}
}
