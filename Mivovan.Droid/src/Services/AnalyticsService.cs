/*
 * Sends analytics events to YandexMetrica through its shared implementation object. Each event is
 * reported either by name alone or by name plus its string attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Autofac;
using Mivovan.Core;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Droid;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms;
using YandexMetricaPCL;

namespace Mivovan.Droid.Services
{
    [Service(Exported = false)]
    public class AnalyticsService : IAnalytics
    {
        #region -- Public methods --
       
        public async void LogEvent(string eventName, Dictionary<string, string> eventDictionary = null)
        {
            // A null dictionary or an empty dictionary fails this check, so the event goes out by
            // name alone. For example, LogEvent("open") and LogEvent("open", new
            // Dictionary<string, string>()) both take this first branch.
            if (!(eventDictionary?.Keys != null &&
                  eventDictionary?.Values != null &&
                  eventDictionary.Keys.Any() &&
                  eventDictionary.Values.Any() &&
                  eventDictionary.Keys.Count == eventDictionary.Values.Count))
            {
                YandexMetrica.Implementation.ReportEvent(eventName);
            }
            else
            {
                // Attributes are attached to the report only when at least one key/value pair
                // exists.
                YandexMetrica.Implementation.ReportEvent(eventName, eventDictionary);
                var firebaseAnalytics = new Android.OS.Bundle();
               
                foreach (var keyValuePair in eventDictionary)
                {
                    firebaseAnalytics.PutString(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        public void SetUserProperty(string propertyKey, string propertyValue)
        {
            if (!string.IsNullOrWhiteSpace(propertyKey))
            {

            }
        }

        #endregion
    }
}
