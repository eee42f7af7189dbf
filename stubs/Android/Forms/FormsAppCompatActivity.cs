// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a
// Forms Application. It makes the app current, shows its MainPage (Appearing while the activity is
// in front, Disappearing when it leaves), passes the activity's life to the app (Start, Sleep,
// Resume) and the back button to the page. The page gets its renderer in the window, which gives each
// of its elements theirs, and is laid out at the screen's size (again when the screen turns).
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Xamarin.Forms.Application _application;
        private Page _shownPage;
        private bool _resumed;
        private bool _started;

        /// <summary>The page on screen.</summary>
        internal Page ShownPage => _shownPage;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new System.ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            ShowMainPage();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                ShowMainPage();
        }

        private void ShowMainPage()
        {
            var page = _application.MainPage;
            if (page == _shownPage)
                return;
            if (_resumed)
                _shownPage?.SendDisappearing();
            if (_shownPage != null)
                Platform.GetRenderer(_shownPage)?.Dispose();
            _shownPage = page;
            if (page != null)
            {
                var renderer = Platform.CreateRendererWithContext(page, this);
                Platform.SetRenderer(page, renderer);
                ((global::Android.Views.ViewGroup)Window.DecorView).AddView(renderer.ViewGroup);
            }
            if (_resumed)
                page?.SendAppearing();
            LayoutPage();
        }

        private void LayoutPage()
        {
            var metrics = Resources.DisplayMetrics;
            _shownPage?.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            LayoutPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started)
                return;
            _started = true;
            _application?.SendStart();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _application?.SendResume();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _resumed = true;
            _shownPage?.SendAppearing();
        }

        protected override void OnPause()
        {
            _resumed = false;
            _shownPage?.SendDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        /// <summary>The page may take the back button; if it doesn't, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (_shownPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
