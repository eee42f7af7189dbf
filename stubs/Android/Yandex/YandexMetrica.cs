// Stand-in for the AppMetrica (Yandex Metrica) analytics SDK bindings (YandexMetricaPCL and
// YandexMetricaAndroid). Activate installs the Android reporter; reported events go to the log
// instead of the analytics service.
using System.Collections.Generic;
using System.Linq;

namespace YandexMetricaPCL
{
    public class YandexMetricaConfig
    {
        public YandexMetricaConfig(string apiKey) { ApiKey = apiKey; }

        public string ApiKey { get; }
    }

    public interface IYandexMetrica
    {
        void ReportEvent(string message);

        void ReportEvent(string message, IDictionary<string, string> parameters);
    }

    public static class YandexMetrica
    {
        /// <summary>The platform's reporter, set by its Activate; null before.</summary>
        public static IYandexMetrica Implementation { get; internal set; }
    }
}

namespace YandexMetricaAndroid
{
    using Android.Util;
    using YandexMetricaPCL;

    public class YandexMetricaImplementation : IYandexMetrica
    {
        private YandexMetricaImplementation() { }

        public static void Activate(Android.Content.Context context, YandexMetricaConfig config, Android.App.Application application)
        {
            YandexMetrica.Implementation = new YandexMetricaImplementation();
        }

        public void ReportEvent(string message) => Log.Info("AppMetrica", "event " + message);

        public void ReportEvent(string message, IDictionary<string, string> parameters) =>
            Log.Info("AppMetrica", "event " + message + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
    }
}
