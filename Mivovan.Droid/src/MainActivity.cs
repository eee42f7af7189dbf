/*
 * Hosts the Xamarin.Forms app on Android and connects it to platform services. OnCreate starts
 * analytics, initializes Forms, passes screen metrics to shared UI code, loads the App, styles the
 * window, subscribes to close and orientation messages on the event bus, and configures the
 * download manager. Those bus messages come back through MessageReceived. The back button either
 * hides the soft keyboard or is sent to shared code as a bus message. A receiver for clicks on
 * download notifications is registered in OnResume and unregistered in OnPause, so it exists only
 * while the activity is in the foreground.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Mivovan.Core.Services;
using Mivovan.Forms.Core;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Plugin.DownloadManager;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using YandexMetricaAndroid;
using YandexMetricaPCL;

namespace Mivovan.Droid {
  /// <summary>
  /// SingleTask keeps one instance, and listing Orientation, ScreenSize and KeyboardHidden here routes rotation
  /// to OnConfigurationChanged instead of recreating the activity.
  /// </summary>
  [Activity( Label = "MIVOVAN", Icon = "@drawable/ic_launcher", Theme = "@style/ActivityTheme", Exported = false, WindowSoftInputMode = SoftInput.AdjustPan, LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden )]
  public class MainActivity : FormsAppCompatActivity, IEventBusSubscriber {
    private const string APPMETRICA_APIKEY = "YOUR_APPMETRICA_API_KEY";
    public static Context AppContext { get; internal set; }
    public static string PackageName { get; internal set; } = "ru.calnorex.mivovan";
    private ModalScrollViewHelper _modalHelper;
    private IEventBusManager _eventbusManager;
    private IOrientationHandler _orientationService;
    private NotificationClickedBroadcastReceiver _receiverNotificationClicked;
    protected override void OnCreate( Bundle bundle ) {
      base.OnCreate( bundle );
      // Set before Forms and the App are created, so static readers have a context from then on.
      AppContext = this.ApplicationContext;

      YandexMetricaConfig ymConfig = new( APPMETRICA_APIKEY );
      YandexMetricaImplementation.Activate( this, ymConfig, Application );

      // Forms must be initialized before LoadApplication and before any Forms types are used.
      Xamarin.Forms.Forms.Init( this, bundle );
      // Passes the pixel size, the density-independent size, the physical diagonal in inches, the
      // average dpi and the density. For example, 1080x1920 pixels at density 3 with 480 dpi on
      // both axes gives 360x640, and a diagonal of sqrt(2.25² + 4²), about 4.59.
      UIHelper.SetDisplayMetrics( new Size( Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels ),
                                new Size( ( int ) ( Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density ), ( int ) ( Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density ) ),
                                Math.Sqrt( Math.Pow( ( Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Xdpi ), 2 ) + Math.Pow( ( Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Ydpi ), 2 ) ),
                                ( Resources.DisplayMetrics.Xdpi + Resources.DisplayMetrics.Ydpi ) / 2,
                                Resources.DisplayMetrics.Density );
      // Remote WebView debugging is turned on only for debuggable builds.
      Android.Webkit.WebView.SetWebContentsDebuggingEnabled( ( ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable ) != 0 );
      // Created before the App loads; OnBackPressed does nothing while this is null.
      _modalHelper = ModalScrollViewHelper.AssistActivity( this );
      LoadApplication( new App( new Setup() ) );

      if ( Build.VERSION.SdkInt < BuildVersionCodes.JellyBean ) {
        Window.DecorView.SetBackgroundColor( Android.Graphics.Color.White );
      } else {
        Window.DecorView.Background = new ColorDrawable( Android.Graphics.Color.White );
      }

      // Status bar colouring needs API 21 or higher. On those versions, translucency must be
      // cleared and system bar backgrounds enabled before SetStatusBarColor has any effect.
      if ( Build.VERSION.SdkInt > BuildVersionCodes.KitkatWatch ) {
        Window.ClearFlags( WindowManagerFlags.TranslucentStatus );
        Window.AddFlags( WindowManagerFlags.DrawsSystemBarBackgrounds );
        Window.SetStatusBarColor( Android.Graphics.Color.Black );
      }

      _eventbusManager = Autofac.ResolutionExtensions.Resolve<IEventBusManager>( AppContainer.Container );
      // Messages of both subscribed types arrive at MessageReceived.
      _eventbusManager.Subscribe<CloseAppMessage>( this );
      _eventbusManager.Subscribe<ChangeOrientationMessage>( this );

      SetupDownloadManager();
    }

    protected override void OnPause() {
      base.OnPause();
      UnregisterReceiver( _receiverNotificationClicked );
    }

    protected override void OnDestroy() {
      base.OnDestroy();
    }

    /// <summary>
    /// Calls base.OnBackPressed directly, bypassing the override, so the default back action runs
    /// without sending another BackButtonPressedMessage. Orientation values other than Sensor and
    /// Landscape leave the orientation unchanged.
    /// </summary>
    public void MessageReceived( object message ) {
      if ( message is CloseAppMessage ) {
        base.OnBackPressed();
        return;
      }

      if ( message is not ChangeOrientationMessage msg )
        return;

      switch ( msg.Orientation ) {
        case ScreenOrientationValue.Sensor: {
            RequestedOrientation = ScreenOrientation.Sensor;
            break;
          }
        case ScreenOrientationValue.Landscape: {
            RequestedOrientation = ScreenOrientation.Landscape;
            break;
          }
      }
    }

    protected override void OnResume() {
      base.OnResume();

      // A new receiver is created on each resume, matching the unregister call in OnPause.
      _receiverNotificationClicked = new NotificationClickedBroadcastReceiver();
      RegisterReceiver( _receiverNotificationClicked, new IntentFilter( "android.intent.action.DOWNLOAD_NOTIFICATION_CLICKED" ) );
    }

    /// <summary>
    /// If the keyboard is showing, back only hides it. Otherwise the press goes to shared code as a
    /// bus message, and the default back action does not run here.
    /// </summary>
    public override void OnBackPressed() {
      if ( _modalHelper == null )
        return;

      if ( _modalHelper.IsKeyboardShown() ) {
        HideKeyboard( this );
        return;
      }
      _eventbusManager.Send( new BackButtonPressedMessage() );
    }

    public override void OnConfigurationChanged( Android.Content.Res.Configuration newConfig ) {
      base.OnConfigurationChanged( newConfig );
      // The listed configuration changes, such as rotation, come here instead of recreating the
      // activity, and each one hides the keyboard.
      HideKeyboard( this );
    }
    private void SetupDownloadManager() {
      if ( CrossDownloadManager.Current is DownloadManagerImplementation instance ) {
        instance.IsVisibleInDownloadsUi = true;
      }
      // The save path comes from the "LocalPath" header. If that header is absent, TryGetValue
      // leaves result at its default and that value is returned.
      CrossDownloadManager.Current.PathNameForDownloadedFile = file => {
        file.Headers.TryGetValue( "LocalPath", out var result );
        return result;

      };
    }
    public static void HideKeyboard( Activity activity ) {
      var inputMethodManager = ( InputMethodManager ) activity.GetSystemService( Context.InputMethodService );
      // Uses the focused view's window token, or a new unattached view when nothing has focus.
      Android.Views.View CurrView = activity.CurrentFocus == null ? new Android.Views.View( activity ) : activity.CurrentFocus;
      inputMethodManager.HideSoftInputFromWindow( CurrView.WindowToken, 0 );
    }

  }
}
