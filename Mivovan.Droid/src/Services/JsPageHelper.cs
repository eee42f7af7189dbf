/*
 * Lets page JavaScript report the current page number through onCurrentPageChanged, which forwards
 * it to a replaceable delegate that does nothing by default.
 */
using Android.Webkit;
using Java.Interop;
using System;

namespace Mivovan.Droid.Services
{
    public class JsPageHelper : Java.Lang.Object
    {

        public Action<int> CurrentPageChanged = obj => { };


        [JavascriptInterface]
        [Export("onCurrentPageChanged")]
        public virtual void OnCurrentPageChanged(int e)
        {
            CurrentPageChanged?.Invoke(e);
        }
    }
}
