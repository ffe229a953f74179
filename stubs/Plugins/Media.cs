// Stand-in for Xam.Plugin.Media (not served here): the gallery hands out the photo the device was given.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
	public class MediaFile : IDisposable
	{
		public MediaFile(string path) { Path = path; }

		public string Path { get; }

		public Stream GetStream() => File.OpenRead(Path);

		public void Dispose() { }
	}
}

namespace Plugin.Media
{
	using Plugin.Media.Abstractions;

	public class MediaPicker
	{
		public bool IsPickPhotoSupported => true;

		public Task<MediaFile> PickPhotoAsync() =>
			Task.FromResult(CrossMedia.GalleryPhoto == null ? null : new MediaFile(CrossMedia.GalleryPhoto));
	}

	public static class CrossMedia
	{
		/// <summary>The file the gallery hands out; null when the person cancels.</summary>
		public static string GalleryPhoto { get; set; }

		public static MediaPicker Current { get; } = new MediaPicker();
	}
}
