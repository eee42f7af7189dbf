/*
 * Turns media-button broadcasts into intents that start a service inside this app. Only key-down
 * events for the headset hook and the play, pause, stop, next and previous keys produce an action
 * string. All other keys are ignored.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using Mivovan.Droid.Services;

namespace Mivovan.Droid.Services
{
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { Intent.ActionMediaButton })]
    public class RemoteControlBroadcastReceiver : BroadcastReceiver
    {
        public string ComponentName => Class.Name;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != Intent.ActionMediaButton)
                return;

            var key_event = (KeyEvent)intent.GetParcelableExtra(Intent.ExtraKeyEvent);
            // Each press arrives as a down event and an up event, and acting on down alone keeps
            // one press from firing twice.
            if (key_event.Action != KeyEventActions.Down) return;

            string action;
            switch (key_event.KeyCode)
            {
                case Keycode.Headsethook:
                // The headset hook button toggles playback, just like the play/pause key.
                case Keycode.MediaPlayPause:
                    action = "com.xamarin.action.TOGGLEPLAYBACK";
                    break;
                case Keycode.MediaPlay:
                    action = "com.xamarin.action.PLAY";
                    break;
                case Keycode.MediaPause:
                    action = "com.xamarin.action.PAUSE";
                    break;
                case Keycode.MediaStop:
                    action = "com.xamarin.action.STOP";
                    break;
                case Keycode.MediaNext:
                    action = "com.xamarin.action.NEXT";
                    break;
                case Keycode.MediaPrevious:
                    action = "com.xamarin.action.PREVIOUS";
                    break;
                default:
                    // Unlisted keys start nothing.
                    return;
            }

            // Only the action and this app's package are set, so the service handling these strings
            // must declare them in its intent filter.
            var serviceIntent = new Intent(action);
            serviceIntent.SetPackage(context.PackageName);
            context.StartService(serviceIntent);
        }
    }
}
