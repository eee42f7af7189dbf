using Android.Content;

namespace Mivovan.Droid
{
    /// <summary>
    /// A tap on a download's notification opens the system's list of downloads.
    /// </summary>
    public class NotificationClickedBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            context.StartActivity(new Intent("android.intent.action.VIEW_DOWNLOADS"));
        }
    }
}
