/*
 * Subclass of WebView that adds a bindable string Uri property; it has no change callback, so
 * setting Uri only stores the value.
 */
using System;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class AgreementViewer : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(AgreementViewer), propertyChanged: null);

        public string Uri
        {
            set { SetValue(UriProperty, value); }
            get { return GetValue(UriProperty) as string; }
        }
    }
}
