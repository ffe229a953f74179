/*
 * Android IMediaService, registered with DependencyService. It reads a file's bytes, and it
 * decodes, scales and re-encodes an image as a JPEG at quality 100; both methods finish
 * synchronously and wrap their result in a completed Task.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Norrabex.Common.Interface;
using Norrabex.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(MediaService))]

namespace Norrabex.Droid
{
	/// <summary>Reads a picked photo and resizes it to a JPEG for upload.</summary>
	public class MediaService : IMediaService
	{
		public Task<byte[]> GetMediaInBytes(string filePath)
		{
			return Task.FromResult(File.ReadAllBytes(filePath));
		}

		public Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
		{
			Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
			// Scales to exactly width by height and ignores the aspect ratio: a 1000x500 photo
			// asked for at 500x500 is squashed to 500x500. Fractional sizes are truncated, so
			// 499.9 becomes 499.
			Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

			using (MemoryStream ms = new MemoryStream())
			{
				resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
				return Task.FromResult(ms.ToArray());
			}
		}
	}
}
