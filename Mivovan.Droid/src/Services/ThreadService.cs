/*
 * Runs actions on Android's main thread: directly when already on it, otherwise by posting to a
 * Handler bound to the main Looper.
 */
using System;
using Android.OS;
using Mivovan.Core.Services;

namespace Mivovan.Droid.Services
{
    public class ThreadService : IThreadService
    {
        public void InvokeOnMainThread(Action action)
        {
            if (action == null) return;

            if (CheckIsOnUIThread())
            {
                action.Invoke();
                return;
            }

            using var handler = new Handler(Looper.MainLooper);
            // Posted actions run later, so the call returns before they execute.
            handler.Post(action);
        }

        public bool IsOnUIThread() => CheckIsOnUIThread();

        private bool CheckIsOnUIThread() => Looper.MainLooper == Looper.MyLooper();
    }
}
