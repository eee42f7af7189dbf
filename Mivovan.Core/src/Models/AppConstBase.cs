using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Mivovan.Core.Models
{
    /// <summary>
    /// Holds the app scheme, endpoint and the API roots derived from BaseUrl. Setting Endpoint or
    /// Schema raises PropertyChanged.
    /// </summary>
    public abstract class AppConstBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Провайдер входа в приложение, обнуляется после перезагрузки 
        /// </summary>
        public string EntranceProvider = null;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Видимость кнопки магазина
        /// </summary>
        public bool ShopButtonVisible = true;

        public string BundleSchema = "lectabundle";

        public string WorkdirName = "MivovanCalnorex";

        readonly string _entrancePath = "/entrance";

        string _endpoint;
        string _schema;

        protected AppConstBase()
        {
            Endpoint = "http://localhost:60076";
            Schema = "mivovan";
            // This runs before any derived constructor body. A derived class that changes IsHttp
            // has to call GetScheme again.
            WebScheme = GetScheme();
        }

        /// <summary>
        /// Устанавливает, приложение собрано в режиме Debug или нет
        /// </summary>
        [Conditional("DEBUG")]
        private void SetConfiguration()
        {
            IsDebug = true;
        }

        /// <summary>
        /// Flips between http and https and recomputes WebScheme to match.
        /// </summary>
        public void SetWebScheme()
        {
            IsHttp = !IsHttp;
            WebScheme = GetScheme();
        }

        protected string GetScheme()
        {
            var schemeType = IsHttp ? SchemeTypes.Http : SchemeTypes.Https;

            return schemeType.ToString().ToLower();
        }

        public bool IsDebug { get; set; }

        /// <summary>
        /// Конечная точка Endpoint для MIVOVAN-сервера
        /// </summary>
        public string Endpoint
        {
            get { return _endpoint; }
            set
            {
                // Setting the same value again raises no event.
                if (_endpoint == value) return;
                _endpoint = value;
                OnPropertyChanged();
            }
        }

        public bool IsHttp { get; protected set; }

        /// <summary>
        /// Схема, используемая для звонков к API
        /// </summary>
        public string WebScheme { get; set; }

        /// <summary>
        /// Схема, используемая для обработки запроса в приложении
        /// </summary>
        public string Schema
        {
            get { return _schema; }
            set
            {
                if (_schema == value) return;
                _schema = value;
                OnPropertyChanged();
            }
        }

        #region Pathes

        /// <summary>
        /// The roots below put BaseUrl after a subdomain prefix, so they are only well-formed when
        /// BaseUrl is a bare host.
        /// </summary>
        public virtual string BaseUrl { get; set; }

        /// <summary>
        /// Отображаемый контент
        /// </summary>
        public string DistributionRoot => WebScheme + "://ds." + BaseUrl + "/api";

        /// <summary>
        /// Обработка хранилища
        /// </summary>
        public string StorageRoot => WebScheme + "://storage." + BaseUrl + "/api";

        /// <summary>
        /// Статистика
        /// </summary>
        public string StatRoot => "http://stats." + BaseUrl + "/api";

        /// <summary>
        /// Пинг
        /// </summary>
        public string PingAddress => "http://stats." + BaseUrl + "/api/public/global";

        /// <summary>
        /// Комментарии и закладки
        /// </summary>
        public string SocialRoot => WebScheme + "://social." + BaseUrl + "/api";

        /// <summary>
        /// Точка входа в систему - путь к страничке авторизации, URL для авторизации через пользовательский провайдер
        /// </summary>
        public string EntranceUri => Schema + ":/" + _entrancePath;
        #endregion Pathes

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
