/*
 * Coarse battery level steps, ordered from full down to low.
 */
namespace ZendaTra.Core
{
	public enum BatteryLevel
	{
		Full,
		ThreeQuarters,
		OneQuarter,
		Low,
	}
}
