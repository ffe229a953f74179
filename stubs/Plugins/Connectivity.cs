// Stand-in for Xam.Plugin.Connectivity (not served here): the device's network state, settable by the device.
namespace Plugin.Connectivity
{
	public class ConnectivityState
	{
		public bool IsConnected { get; set; } = true;
	}

	public static class CrossConnectivity
	{
		public static ConnectivityState Current { get; } = new ConnectivityState();
	}
}
