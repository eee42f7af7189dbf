/*
 * Declares four event-handler delegate types for cover reload, playing, status change and
 * buffering events. All four share the same signature, taking a sender and plain EventArgs, so
 * none of them carries extra event data.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using Mivovan.Core.Services.Auth;
using Mivovan.Forms.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Mivovan.Droid.Services
{
    public delegate void CoverReloadedEventHandler(object sender, EventArgs e);

    public delegate void PlayingEventHandler(object sender, EventArgs e);

    public delegate void StatusChangedEventHandler(object sender, EventArgs e);
    public delegate void BufferingEventHandler(object sender, EventArgs e);
}
