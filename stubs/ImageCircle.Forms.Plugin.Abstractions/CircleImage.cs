// Stand-in for the ImageCircle plugin (not served here): an image shown in a circle; the platform draws the circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
	public class CircleImage : Image
	{
	}
}
