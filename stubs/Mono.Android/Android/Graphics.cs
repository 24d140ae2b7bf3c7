// Stand-in for Xamarin.Android's Android.Graphics bitmaps (Mono.Android, not to be had here), plain and
// headless: there are no pixels here. A bitmap knows its size (read from a PNG or JPEG header) and keeps
// the encoded bytes it was decoded from; compressing writes those bytes back.
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		private readonly byte[] _encoded;

		internal Bitmap(int width, int height, byte[] encoded)
		{
			Width = width;
			Height = height;
			_encoded = encoded;
		}

		public int Width { get; }

		public int Height { get; }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src._encoded);

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(_encoded, 0, _encoded.Length);
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			private CompressFormat()
			{
			}

			public static CompressFormat Png { get; } = new CompressFormat();

			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>The bitmap of a PNG or JPEG file; null when the file is missing or not an image (as on a phone).</summary>
		public static Bitmap DecodeFile(string pathName)
		{
			var bytes = File.Exists(pathName) ? File.ReadAllBytes(pathName) : new byte[0];
			if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				return new Bitmap(BigEndian(bytes, 16, 4), BigEndian(bytes, 20, 4), bytes);
			}
			// JPEG: the frame header (SOF0..SOF15 but DHT, JPG and DAC) holds height and width.
			for (var i = 2; bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8 && i + 9 < bytes.Length && bytes[i] == 0xFF; i += 2 + BigEndian(bytes, i + 2, 2))
			{
				var marker = bytes[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					return new Bitmap(BigEndian(bytes, i + 7, 2), BigEndian(bytes, i + 5, 2), bytes);
				}
			}
			return null;
		}

		private static int BigEndian(byte[] bytes, int offset, int count)
		{
			var value = 0;
			for (var i = 0; i < count; i++)
			{
				value = (value << 8) | bytes[offset + i];
			}
			return value;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}
}
