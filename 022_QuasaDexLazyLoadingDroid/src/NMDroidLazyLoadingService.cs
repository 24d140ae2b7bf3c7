using System;
using System.Runtime.CompilerServices;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MvvmCross.Platform;
using QuasaDex.LazyLoading.Core;

namespace QuasaDex.LazyLoading.Droid
{
	/// <summary>
	/// Loads bitmaps into image views through the image cache. Each view remembers the load request
	/// it waits for, so a late image of an earlier request is not set; images are set on the main
	/// thread.
	/// </summary>
	public class NMDroidLazyLoadingService : AbstractCachingNMLazyLoadingService<Bitmap, ImageView>
	{
		private readonly INMImageCache<Bitmap> _cache;
		private readonly ConditionalWeakTable<ImageView, StrongBox<int>> _loadRequestIdentifiers = new ConditionalWeakTable<ImageView, StrongBox<int>>();

		public NMDroidLazyLoadingService()
		{
			_cache = Mvx.Resolve<INMImageCache<Bitmap>>();
		}

		protected override INMImageCache<Bitmap> Cache => _cache;

		private StrongBox<int> LoadRequestIdentifier(ImageView imageView) => _loadRequestIdentifiers.GetOrCreateValue(imageView);

		protected override void PrepareImageViewForLoadRequest(ImageView imageView, int loadRequestIdentifier)
		{
			LoadRequestIdentifier(imageView).Value = loadRequestIdentifier;
		}

		protected override void PrepareImageViewForLoadRequestCancellation(ImageView imageView)
		{
			LoadRequestIdentifier(imageView).Value = 0;
		}

		protected override NMImageSize GetSizeOfImageView(ImageView imageView)
		{
			return new NMImageSize { Width = imageView.Width, Height = imageView.Height };
		}

		/// <summary>
		/// Identifier 0 (clearing the view) always applies; another only while the view waits for it.
		/// </summary>
		protected override void AssignImageToImageView(Bitmap image, ImageView imageView, int loadRequestIdentifier = 0)
		{
			Action assign = () =>
			{
				if (loadRequestIdentifier == 0 || loadRequestIdentifier == LoadRequestIdentifier(imageView).Value)
				{
					imageView.SetImageBitmap(image);
				}
			};
			if (Looper.MyLooper() == Looper.MainLooper)
			{
				assign();
			}
			else
			{
				imageView.Post(assign);
			}
		}
	}
}
