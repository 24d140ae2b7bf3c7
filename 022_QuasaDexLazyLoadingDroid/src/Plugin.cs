using Android.Graphics;
using Android.Widget;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.LazyLoading.Core;

namespace QuasaDex.LazyLoading.Droid
{
	public class Plugin : IMvxPlugin
	{
		/// <summary>
		/// Lazy singletons, since the 007 classes resolve the other plugins' services when built.
		/// The image cache keeps scaled copies (per view size) in front of the downloaded originals;
		/// the originals also serve the backup-key fallback.
		/// </summary>
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMImageDownloadingService, NMImageDownloadingService>();
			Mvx.LazyConstructAndRegisterSingleton<INMImageLoadingService<Bitmap>, NMBitmapLoadingService>();
			Mvx.LazyConstructAndRegisterSingleton<INMImageScalingService, NMBitmapScalingService>();
			Mvx.RegisterSingleton<INMImageCache<Bitmap>>(() => new NMCompositeImageCache<Bitmap>
			{
				ImageCache = new NMScalingDiskImageCache<Bitmap>(),
				BackupImageCache = new NMScalingDiskImageCache<Bitmap> { SaveScaledImages = false }
			});
			Mvx.LazyConstructAndRegisterSingleton<INMLazyLoadingService<Bitmap, ImageView>, NMDroidLazyLoadingService>();
		}
	}
}
