// Stand-in for Android.Telephony (Mono.Android): the stand-in device is a GSM phone.
namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
        Cdma = 2,
        Sip = 3,
    }

    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }

        public PhoneType PhoneType => PhoneType.Gsm;
    }
}
