namespace Mivovan.Droid.Application
{
    /// <summary>
    /// The player service that RemoteControlBroadcastReceiver's "com.xamarin.action.*" intents are
    /// meant for. AudioService only keeps a reference to it; audio playback is not written in this
    /// app (AudioService's bodies are empty).
    /// </summary>
    public class MediaPlayerService
    {
    }
}
