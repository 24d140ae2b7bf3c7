using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using QuasaDex.LazyLoading.Core;

namespace QuasaDex.LazyLoading.Droid
{
	/// <summary>
	/// Scales an image down to fit the size, keeping its aspect ratio, and writes it as JPEG or PNG
	/// after the output file's extension.
	/// </summary>
	public class NMBitmapScalingService : INMImageScalingService
	{
		public Task ScaleImage(string inAbsoluteFilePath, string outAbsoluteFilePath, NMImageSize outSize, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				var bitmap = BitmapFactory.DecodeFile(inAbsoluteFilePath) ?? throw new IOException("Not an image: " + inAbsoluteFilePath);
				var scale = Math.Min(1, Math.Min((double)outSize.Width / bitmap.Width, (double)outSize.Height / bitmap.Height));
				var scaled = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)), true);
				var extension = System.IO.Path.GetExtension(outAbsoluteFilePath).ToLowerInvariant();
				var format = extension == ".jpg" || extension == ".jpeg" ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png;
				using (var stream = File.Create(outAbsoluteFilePath))
				{
					scaled.Compress(format, 90, stream);
				}
			}, cancellationToken);
		}
	}
}
