/*
 * Decodes an image file into a bitmap on a thread-pool task, as the loading step its base class
 * calls.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using QuasaDex.LazyLoading.Core;

namespace QuasaDex.LazyLoading.Droid
{
	/// <summary>
	/// Decodes image files into bitmaps, off the main thread.
	/// </summary>
	public class NMBitmapLoadingService : NMLoadRequestCollapsingImageLoadingService<Bitmap>
	{
		protected override Task<Bitmap> DoLoadImage(string filePath, NMImageSize size, CancellationToken cancellationToken)
		{
			// The size is not used; a file the decoder returns null for faults the task with an
			// IOException.
			return Task.Run(() => BitmapFactory.DecodeFile(filePath) ?? throw new IOException("Not an image: " + filePath), cancellationToken);
		}
	}
}
