using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MvvmCross.Platform;
using QuasaDex.LazyLoading.Core;

namespace QuasaDex.LazyLoading.Droid.Widgets
{
	/// <summary>
	/// An image view showing the image at ImageUrl (bindable), loaded through the lazy-loading
	/// service. Subclasses hear how each load ended; a load replaced by a newer one is not reported.
	/// </summary>
	public class NMLazyLoadingImageView : ImageView
	{
		private string _imageUrl;
		private int _loadCount;

		public NMLazyLoadingImageView(Context context) : base(context)
		{
		}

		public NMLazyLoadingImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public NMLazyLoadingImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public NMLazyLoadingImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		/// <summary>
		/// The image's absolute URL; null or empty clears the image. Setting another value loads it.
		/// </summary>
		public string ImageUrl
		{
			get { return _imageUrl; }
			set
			{
				if (value != _imageUrl)
				{
					_imageUrl = value;
					LoadImage(value);
				}
			}
		}

		private async void LoadImage(string url)
		{
			var load = ++_loadCount;
			try
			{
				var uri = string.IsNullOrEmpty(url) ? null : new Uri(url);
				await Mvx.Resolve<INMLazyLoadingService<Bitmap, ImageView>>().LoadImageAsync(uri, this);
				if (load == _loadCount)
				{
					OnImageLoadingSucceeded();
				}
			}
			catch (Exception exception)
			{
				if (load == _loadCount)
				{
					OnImageLoadingFailed(exception);
				}
			}
		}

		protected virtual void OnImageLoadingSucceeded()
		{
		}

		protected virtual void OnImageLoadingFailed(Exception exception)
		{
		}
	}
}
