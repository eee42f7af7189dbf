/*
 * Answers network questions for shared code by querying Android system services through the
 * application context. It reports whether an active network is connected or connecting, whether
 * the telephony service reports a GSM phone, and whether Wi-Fi is enabled and associated with a
 * network.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Mivovan.Core.Network.Interfaces;

namespace Mivovan.Droid {
  public class NetworkConnectionDroid : INetworkConnection {

    public bool CheckNetworkConnection() {
      var connectivityManager = ( ConnectivityManager ) Android.App.Application.Context.GetSystemService( Context.ConnectivityService );
      var activeConection = connectivityManager.ActiveNetworkInfo;
      // ActiveNetworkInfo is null when there is no active network, which gives false.
      return ( activeConection != null ) && activeConection.IsConnectedOrConnecting;
    }

    public bool HasModule() => ( ( TelephonyManager ) Android.App.Application.Context.GetSystemService( Context.TelephonyService ) ).PhoneType == Android.Telephony.PhoneType.Gsm;

    public bool IsWiFiConnection() {
      var manager = ( Android.Net.Wifi.WifiManager ) Android.App.Application.Context.GetSystemService( Context.WifiService );
      // A NetworkId of -1 means no current network, so Wi-Fi that is enabled but unassociated
      // returns false.
      if ( manager.IsWifiEnabled && manager.ConnectionInfo.NetworkId != -1 ) {
        return true;
      }
      return false;
    }
  }
}
