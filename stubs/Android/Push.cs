// Stand-in for the push messaging service (Firebase Cloud Messaging): when the app starts, the device's token
// is handed to each messaging service the app declares for the messaging event.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Headless;

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Service
	{
		public virtual void OnNewToken(string token) { }

		internal static void HandToken(Assembly app)
		{
			var token = Guid.NewGuid().ToString("N");
			foreach (var type in app.GetTypes().Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))))
				MainLoop.Post(() => ((FirebaseMessagingService)Activator.CreateInstance(type)).OnNewToken(token));
		}
	}
}
