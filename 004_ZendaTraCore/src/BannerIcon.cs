/*
 * The two icon kinds, Bluetooth and location, that a banner can carry.
 */
namespace ZendaTra.Core
{
	public enum BannerIcon
	{
		Bluetooth,
		Location,
	}
}
