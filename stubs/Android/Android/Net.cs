// Stand-in for Android.Net and Android.Net.Wifi (Mono.Android): the stand-in device is on a
// connected Wi-Fi network.
namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }

        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        /// <summary>The Wi-Fi network the device is on.</summary>
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo() { }

        /// <summary>The id of the joined network (-1 would mean none).</summary>
        public int NetworkId => 1;
    }

    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager() { }

        public bool IsWifiEnabled => true;

        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }
}
