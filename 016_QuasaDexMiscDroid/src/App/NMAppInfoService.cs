using Android.Content;
using Android.Content.PM;
using MvvmCross.Platform.Droid;
using QuasaDex.Misc.Core.App;

namespace QuasaDex.Misc.Droid.App
{
	/// <summary>
	/// The app's package name and its version name and code from the manifest.
	/// </summary>
	public class NMAppInfoService : AbstractNMAppInfoService
	{
		private readonly Context _context;

		public NMAppInfoService(IMvxAndroidGlobals globals)
		{
			_context = globals.ApplicationContext;
		}

		private PackageInfo PackageInfo => _context.PackageManager.GetPackageInfo(_context.PackageName, 0);

		public override string AppId => _context.PackageName;

		public override string CurrentVersionName => PackageInfo.VersionName;

		public override string CurrentVersionCode => PackageInfo.VersionCode.ToString();
	}
}
