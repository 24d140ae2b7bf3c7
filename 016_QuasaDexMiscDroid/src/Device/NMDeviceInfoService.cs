/*
 * Describes the device from Android's Build values. Platform and form factor are fixed, so every
 * Android device, tablets included, reports Phone.
 */
using Android.OS;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Device;

namespace QuasaDex.Misc.Droid.Device
{
	/// <summary>
	/// The device as Android's build info describes it.
	/// </summary>
	public class NMDeviceInfoService : INMDeviceInfoService
	{
		public NMPlatform Platform => NMPlatform.Droid;

		public NMFormFactor FormFactor => NMFormFactor.Phone;

		public string Model => Build.Model;

		public string ModelManufacturerName => Build.Manufacturer;

		/// <summary>
		/// Joins name and release, for example "Android 8.1.0".
		/// </summary>
		public string OS => OSName + " " + OSVersion;

		public string OSName => "Android";

		public string OSVersion => Build.VERSION.Release;
	}
}
