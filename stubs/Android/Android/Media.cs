// Stand-in for Android.Media.MediaPlayer (Mono.Android): the app only holds a field of this type.
namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object { }
}
