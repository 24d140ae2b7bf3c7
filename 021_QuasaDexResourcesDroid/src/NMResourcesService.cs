using Android.Content;
using MvvmCross.Platform.Droid;
using QuasaDex.Resources.Core;

namespace QuasaDex.Resources.Droid
{
	/// <summary>
	/// The app's string resources, looked up by their name (R.string.key).
	/// </summary>
	public class NMResourcesService : INMResourcesService
	{
		private readonly Context _context;

		public NMResourcesService(IMvxAndroidGlobals globals)
		{
			_context = globals.ApplicationContext;
		}

		/// <summary>
		/// Throws Resources.NotFoundException for a key the app has no string for.
		/// </summary>
		public string GetString(string key)
		{
			var id = _context.Resources.GetIdentifier(key, "string", _context.PackageName);
			return _context.GetString(id);
		}
	}
}
