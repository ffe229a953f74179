// The resource ids a build generates for the files under Resources.
namespace Norrabex.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			/// <summary>
			/// Each name is a drawable's file name. C# names are case-sensitive, so Pet_shop and
			/// Petshop are two separate resources.
			/// </summary>
			public const int Accomodation = 0x7f020000;
			public const int Bar = 0x7f020001;
			public const int border = 0x7f020002;
			public const int Breeder = 0x7f020003;
			public const int Cafe = 0x7f020004;
			public const int Camping = 0x7f020005;
			public const int CurrentLoc = 0x7f020006;
			public const int Danger = 0x7f020007;
			public const int Daycare = 0x7f020008;
			public const int Dog_Park = 0x7f020009;
			public const int DogBeach = 0x7f02000a;
			public const int Dogfriendlyrental = 0x7f02000b;
			public const int DogPark3 = 0x7f02000c;
			public const int Dogrescue = 0x7f02000d;
			public const int Event = 0x7f02000e;
			public const int Groomers = 0x7f02000f;
			public const int Hikeandwalks = 0x7f020010;
			public const int launcher_logo = 0x7f020011;
			public const int LocationCheckIn = 0x7f020012;
			public const int Pet_shop = 0x7f020013;
			public const int Petshop = 0x7f020014;
			public const int Tour = 0x7f020015;
			public const int Training = 0x7f020016;
			public const int Vet = 0x7f020017;
			public const int Winery = 0x7f020018;
		}

		public partial class Layout
		{
			/// <summary>
			/// The stub LayoutInflater picks the first Layout field whose value equals the
			/// requested id and then loads "layout/XamarinMapInfoWindow.xml" by that field's name,
			/// so each value must be unique among the Layout fields.
			/// </summary>
			public const int XamarinMapInfoWindow = 0x7f030000;
		}

		public partial class Id
		{
			/// <summary>
			/// The inflater looks these up by name, using the part of each android:id after '/', so
			/// every id in a layout must match one of these names exactly.
			/// </summary>
			public const int Dogname = 0x7f040000;
			public const int InfoWindowImage = 0x7f040001;
			public const int InfoWindowSubtitle = 0x7f040002;
			public const int InfoWindowTitle = 0x7f040003;
			public const int PawImage = 0x7f040004;
			public const int textName = 0x7f040005;
		}
	}
}
