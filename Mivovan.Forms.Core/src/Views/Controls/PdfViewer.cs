/*
 * Exposes a bindable string Source and passes each new value to SourceChangedEvent subscribers,
 * with the control as sender. PageCount and NavigateToUrlAction are plain properties without
 * change notification.
 */
using System;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class PdfViewer : ContentView
    {
        public static BindableProperty SourceProperty =
            BindableProperty.Create("Source",
                typeof(string),
                typeof(PdfViewer),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: SourcePropertyChanged);

        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public event EventHandler<string> SourceChangedEvent;

        private static void SourcePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // This is a reference comparison on object, so setting the same string instance again
            // raises no event.
            if(oldvalue == newvalue)
                return;

            var el = (PdfViewer) bindable;
            el.SourceChangedEvent?.Invoke(el, (string)newvalue);
        }

        public int PageCount { get; set; }

        public Action<string> NavigateToUrlAction { get; set; }
    }
}
