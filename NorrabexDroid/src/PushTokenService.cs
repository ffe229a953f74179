using Android.App;
using Firebase.Messaging;
using Xamarin.Forms;

namespace Norrabex.Droid
{
	/// <summary>Receives the device's push token; the app sends it to the server with the signed-in user.</summary>
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class PushTokenService : FirebaseMessagingService
	{
		public override void OnNewToken(string token)
		{
			App.DeviceToken = token;
			MessagingCenter.Send("", "UpdateDeviceToken");
		}
	}
}
