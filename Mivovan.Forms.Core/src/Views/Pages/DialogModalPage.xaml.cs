/*
 * Code-behind for a modal dialog whose update button opens a download or store page, picking the
 * link by runtime platform and then how to open it.
 */
using System;
using Autofac;
using Mivovan.Core.Services.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class DialogModalPage
    {
        private readonly IExternalLinkHandler _externalLinkHandler;

        public DialogModalPage()
        {
            InitializeComponent();
            // Resolved from the global Autofac container, which must already be built when this
            // page is constructed.
            _externalLinkHandler = AppContainer.Container.Resolve<IExternalLinkHandler>();
        }

        private void UpdateButton_OnClick(object sender, EventArgs e)
        {
            var AppGalleryUrl = "https://downloads.example/apps/win/last/";

            if (Device.RuntimePlatform == Device.iOS)
            {
                AppGalleryUrl = "https://apps.apple.com/ru/app/лекта/idAPP_STORE_ID";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                AppGalleryUrl = "https://play.google.com/store/apps/details?id=PLAY_STORE_APP_ID";
            }

            // WPF keeps the default download link and opens it through the resolved handler
            // instead of Device.OpenUri.
            if (Device.RuntimePlatform == "WPF")
            {
                _externalLinkHandler.OpenLink(AppGalleryUrl);
            }
            else
            {
                Device.OpenUri(new Uri(AppGalleryUrl));
            }
        }
    }
}
