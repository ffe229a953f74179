// Stand-in for Mono.Android: the activities, views, widgets and bitmaps the Droid project calls (bitmaps are decoded, scaled and encoded by SkiaSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Headless;
using SkiaSharp;

namespace Android.OS
{
	public class Bundle { }
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	public static class ResourceIdManager
	{
		/// <summary>
		/// This stub does nothing here, unlike Xamarin.Android, where the call updates the resource
		/// ids of referenced libraries.
		/// </summary>
		public static void UpdateIdValues() { }
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string LayoutInflaterService = "layout_inflater";

		/// <summary>
		/// Any other service name gives null in this stub, whereas Android returns the matching
		/// system service.
		/// </summary>
		public object GetSystemService(string name) => name == LayoutInflaterService ? new LayoutInflater() : null;
	}

	public class Intent
	{
		public Intent(Context packageContext, Type type) { Type = type; }

		internal Type Type { get; }
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		/// <summary>
		/// Returns a Drawable that only records the id and loads nothing; Android loads the
		/// resource and throws Resources.NotFoundException for an unknown id.
		/// </summary>
		public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
	}

	public class Activity : Context
	{
		protected virtual void OnCreate(Bundle savedInstanceState) { }

		public void StartActivity(Intent intent) => MainLoop.Post(() => Start(intent.Type));

		/// <summary>The system creating an activity: a new instance, then OnCreate.</summary>
		public static Activity Start(Type type)
		{
			var activity = (Activity)Activator.CreateInstance(type);
			activity.OnCreate(null);
			return activity;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }

		public string[] Actions { get; }
	}

	public class Service : Context
	{
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}
}

namespace Android.Locations
{
	// Only the namespace is imported by the Droid code.
	public class LocationManager { }
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public class View
	{
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public Drawable Background { get; set; }
		public virtual Color DrawingCacheBackgroundColor { get; set; }
		public Content.Res.Resources Resources { get; } = new Content.Res.Resources();

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundDrawable(Drawable background) => Background = background;
		public T FindViewById<T>(int id) where T : View => (T)Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;
		protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public void AddView(View child) => children.Add(child);
		internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
	}

	/// <summary>Builds a view tree from a layout file of the app (embedded as "layout/NAME.xml"), ids from its Resource class.</summary>
	public class LayoutInflater
	{
		static readonly XNamespace ns = "http://schemas.android.com/apk/res/android";

		public View Inflate(int resource, ViewGroup root)
		{
			var designer = AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => (a, d: a.GetCustomAttribute<Runtime.ResourceDesignerAttribute>())).First(x => x.d?.IsApplication == true);
			var type = designer.a.GetType(designer.d.FullName);
			var name = type.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == resource).Name;
			using (var stream = designer.a.GetManifestResourceStream("layout/" + name + ".xml"))
				return Build(XElement.Load(stream), type.GetNestedType("Id"));
		}

		static View Build(XElement x, Type ids)
		{
			// Only element names that match a class in this stub's Android.Widget can be built,
			// and any element with children must be a ViewGroup; Android also inflates other view
			// classes.
			var view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + x.Name.LocalName));
			var id = (string)x.Attribute(ns + "id");
			if (id != null)
				view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
			foreach (var child in x.Elements())
				((ViewGroup)view).AddView(Build(child, ids));
			return view;
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		public string Text { get; set; }
		public string Hint { get; set; }
	}

	public class EditText : TextView
	{
		public EditText() { Background = new Drawable(); }
	}

	public class ImageView : View
	{
		public Bitmap Bitmap { get; private set; }

		public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
	}

	public class LinearLayout : ViewGroup { }
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb) { this.argb = argb; }

		public int ToArgb() => argb;
		public static Color Transparent => new Color(0);
	}

	public class PorterDuff
	{
		public enum Mode { SrcIn }
	}

	public class Bitmap
	{
		internal Bitmap(SKBitmap image) { Image = image; }

		internal SKBitmap Image { get; }
		public int Width => Image.Width;
		public int Height => Image.Height;

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
			new Bitmap(src.Image.Resize(src.Image.Info.WithSize(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var data = Image.Encode(format.Format, quality))
				data.SaveTo(stream);
			// Never returns false here, whereas Android's compress returns false when it fails.
			return true;
		}

		public sealed class CompressFormat
		{
			CompressFormat(SKEncodedImageFormat format) { Format = format; }

			internal SKEncodedImageFormat Format { get; }
			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var image = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
			return image == null ? null : new Bitmap(image);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable
	{
		/// <summary>The drawable resource it was loaded from, 0 for none.</summary>
		public int ResourceId { get; set; }
		public Color? FilterColor { get; private set; }
		public PorterDuff.Mode? FilterMode { get; private set; }

		/// <summary>
		/// Only stores the color and mode; Android applies the filter when the drawable is drawn.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			FilterColor = color;
			FilterMode = mode;
		}
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; }
	}
}
