/*
 * Android Handler that, while paused, stores copies of messages sent through SendMessageAtTime on
 * a stack and reports them accepted instead of queuing them; Resume sends them to the front of the
 * queue, ahead of already-queued work.
 */
using Android.OS;
using System.Collections.Generic;

namespace Mivovan.Droid.Controls
{
    public class PausableHandler : Handler
    {
        private volatile bool isPaused;
        readonly Stack<Message> stack = new Stack<Message>();

        public PausableHandler(Looper l) : base(l)
        {
        }

        public void Pause()
        {
            isPaused = true;
        }

        public void Resume()
        {
            if (!isPaused)
                return;
            isPaused = false;
            while (stack.Count > 0)
            {
                var m = stack.Pop();
                // Popping and sending each to the front restores the original order: A, B, C
                // pushed still run as A, B, C; their scheduled times are dropped.
                SendMessageAtFrontOfQueue(m);
            }
        }

        public override bool SendMessageAtTime(Message msg, long uptimeMillis)
        {
            if (isPaused)
            {
                stack.Push(Message.Obtain(msg));
                return true;
            }
            else
                return base.SendMessageAtTime(msg, uptimeMillis);
        }
    }
}
