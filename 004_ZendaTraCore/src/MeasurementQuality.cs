/*
 * Measurement quality, with Undefined as the default zero value.
 */
namespace ZendaTra.Core
{
	public enum MeasurementQuality
	{
		Undefined,
		Good,
	}
}
