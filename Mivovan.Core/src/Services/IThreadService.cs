/*
 * Checks for the UI thread and runs an action on the main thread.
 */
using System;

namespace Mivovan.Core.Services
{
    public interface IThreadService
    {
        bool IsOnUIThread();
        void InvokeOnMainThread(Action action);
    }
}
