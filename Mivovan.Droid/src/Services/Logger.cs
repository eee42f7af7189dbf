/*
 * Writes timestamped messages to Android's log, using the level name (Info, Error, Trace or Fatal)
 * as the tag. Error and Fatal entries append the calling code's type, method, file and line, plus
 * the exception text when one is given. A static lock serialises every write across all instances,
 * and the Debug overloads discard their input.
 */
using System;
using System.Diagnostics;
using Android.Util;
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.Droid.Services
{
    public class Logger : ILogger
    {
        #region -- Private properties --

        /// <summary>
        /// The lock is static, so writes from different threads and different Logger instances are
        /// serialised against each other.
        /// </summary>
        private static volatile object _lockObj = new object();

        #endregion

        #region -- Public methods --

        public void Info(string message)
        {
            lock (_lockObj) { Log.Info("Info", $"[{DateTime.Now}] {message}"); }
        }

        public void Error(string message)
        {
            lock (_lockObj)
            {
                message += TraceCallingLine();
                Log.Error("Error", $"[{DateTime.Now}] {message}");
            }
        }

        public void Error(Exception ex, string message)
        {
            lock (_lockObj)
            {
                message += TraceCallingLine() + ex;
                Log.Error("Error", $"[{DateTime.Now}] {message}");
            }
        }

        public void Error(Exception ex)
        {
            lock (_lockObj)
            {
                var message = TraceCallingLine() + ex;
                Log.Error("Error", $"[{DateTime.Now}] {message}");
            }
        }

        public void Debug(string message) { }
        public void Debug(Exception ex) { }

        public void Trace(string message)
        {
            lock (_lockObj) { Log.Info("Trace", $"[{DateTime.Now}] {message}"); }
        }

        public void Fatal(Exception ex, string message)
        {
            lock (_lockObj)
            {
                message += TraceCallingLine() + ex;
                Log.Error("Fatal", $"[{DateTime.Now}] {message}");
            }
        }

        #endregion

        #region -- Private methods --

        private string TraceCallingLine(Exception ex = null)
        {
            var frame = new StackTrace(true)?.GetFrame(2);
            return $"{frame?.GetMethod()?.DeclaringType?.FullName ?? "NoTypeResolved"}" +
                   $".{frame?.GetMethod()?.Name ?? "NoMethodResolved"} " +
                   $"in {frame?.GetFileName()}:{frame?.GetFileLineNumber() ?? 0}\n";
        }

        #endregion
    }
}
