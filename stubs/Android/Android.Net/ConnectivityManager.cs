// Stand-in for Android.Net.ConnectivityManager / NetworkInfo (Mono.Android): the device's network state, which is this
// machine's: a network is active while a non-loopback interface is up and the device is not in airplane mode.
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        // The device's airplane-mode switch (Settings > Network): on, no network is active. A test may flip it.
        public static bool AirplaneMode { get; set; }

        // The active network, or null when there is none.
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                if (AirplaneMode) return null;
                var up = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return up == null ? null : new NetworkInfo(up.Name, true);
            }
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(string typeName, bool connected) { TypeName = typeName; IsConnected = connected; }

        public string TypeName { get; }
        public bool IsConnected { get; }
    }
}
