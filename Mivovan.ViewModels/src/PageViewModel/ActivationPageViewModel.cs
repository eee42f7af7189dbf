/*
 * Drives the code-activation page. Every change to ActivationCode runs validation, and
 * ActivateCommand normalises the code, sends it to the activation service, broadcasts refresh
 * messages over the event bus and logs an analytics result. IsButtonEnabled doubles as the
 * validation gate: while it is true, CheckIsCodeValid returns at once, so the command clears it
 * first to force a real check. Success and each failure kind leave a different mix of flags and
 * error text. Every run that passes validation then reloads the certificate count that controls
 * the showcase button. Clear resets the flags for the next visit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Mivovan.Core.Models.Exceptions;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Models.Tools;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Services;
using Mivovan.Core.Services.ActionCode;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Viewmodel Страницы активации кодов
    /// </summary>
    public class ActivationPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Сервис активации кодов
        /// </summary>
        private readonly IActivationCodeService _activationCodeService;

        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Текст ошибки
        /// </summary>
        private string _mistakeText;

        /// <summary>
        /// Флаг статуса ввода кода
        /// </summary>
        private bool _isSuccess;

        /// <summary>
        /// Флаг отображения ошибки
        /// </summary>
        private bool _isErrorVisible;

        /// <summary>
        /// Флаг, отображения ответа сервера
        /// </summary>
        private bool _actionWaiting;

        /// <summary>
        /// Состояние кода
        /// </summary>
        private TextBoxState _codeState;

        /// <summary>
        /// Флаг доступности кнопки активации кода
        /// </summary>
        private bool _isButtonEnabled = true;

        /// <summary>
        /// Шина сообщений
        /// </summary>
        private readonly IEventBusManager _eventBusManager;

        /// <summary>
        /// Сервис сети
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Константа приложения
        /// </summary>
        private readonly IAppConst _appConst;

        /// <summary>
        /// Код активации сертификата
        /// </summary>
        private string _activationCode;

        /// <summary>
        /// Название страницы
        /// </summary>
        public override string PageName { get; } = PageNameConstant.ActivationPage;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="activationCodeService">Сервис активации кодов</param>
        /// <param name="logger">Логгер</param>
        /// <param name="appConst">Константы приложения</param>
        /// <param name="eventBusManager">Шина сообщений</param>
        /// <param name="navigationService">Сервис навигации</param>
        /// <param name="networkService">Сервис сети</param>
        /// <param name="analytics">Аналитика</param>
        public ActivationPageViewModel(IActivationCodeService activationCodeService, ILogger logger, IAppConst appConst, IEventBusManager eventBusManager, INavigationService navigationService, INetworkService networkService, IAnalytics analytics)
            : base(navigationService, analytics)
        {
            // The navigation service and analytics go to the base class; the remaining services
            // are kept for the activation flow and the certificate count.
            _activationCodeService = activationCodeService;
            _logger = logger;
            _appConst = appConst;
            _eventBusManager = eventBusManager;
            _networkService = networkService;
        }

        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string MistakeText
        {
            get
            {
                return _mistakeText;
            }
            set
            {
                // The equality guard raises PropertyChanged only on a real change; the other
                // setters follow the same rule.
                if (string.Equals(_mistakeText, value))
                    return;

                _mistakeText = value;
                OnPropertyChanged(nameof(MistakeText));
            }
        }

        /// <summary>
        /// Флаг статуса ввода кода
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return _isSuccess;
            }
            set
            {
                if (_isSuccess == value)
                    return;

                _isSuccess = value;
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        /// <summary>
        /// Флаг отображения ошибки
        /// </summary>
        public bool IsErrorVisible
        {
            get
            {
                return _isErrorVisible;
            }
            set
            {
                if (_isErrorVisible == value)
                    return;

                _isErrorVisible = value;
                OnPropertyChanged(nameof(IsErrorVisible));
            }
        }

        /// <summary>
        /// Флаг, отображения ответа сервера
        /// </summary>
        public bool ActionWaiting
        {
            get
            {
                return _actionWaiting;
            }
            set
            {
                if (_actionWaiting == value)
                    return;

                _actionWaiting = value;
                OnPropertyChanged(nameof(ActionWaiting));
            }
        }

        /// <summary>
        /// Состояние кода
        /// </summary>
        public TextBoxState CodeState
        {
            get
            {
                return _codeState;
            }
            set
            {
                if (_codeState == value)
                    return;

                _codeState = value;
                OnPropertyChanged(nameof(CodeState));
            }
        }

        /// <summary>
        /// Флаг доступности кнопки активации кода
        /// </summary>
        public bool IsButtonEnabled
        {
            get
            {
                return _isButtonEnabled;
            }
            set
            {
                if (_isButtonEnabled == value)
                    return;

                _isButtonEnabled = value;
                OnPropertyChanged(nameof(IsButtonEnabled));
            }
        }

        /// <summary>
        /// Флаг доступности кнопки перехода в витрину
        /// </summary>
        public bool IsGoToShowcaseEnabled => CertCount > 0;

        /// <summary>
        /// Starts at 0, so IsGoToShowcaseEnabled is false until a certificate count has been
        /// fetched.
        /// </summary>
        private int _certCount;

        /// <summary>
        /// Количество доступных сертификатов
        /// </summary>
        public int CertCount
        {
            get { return _certCount; }
            set
            {
                if (_certCount == value) return;
                _certCount = value;
                // IsGoToShowcaseEnabled and CertText are computed from CertCount and have no
                // setters, so their change notifications are raised here. For example, going from
                // 0 to 2 turns the showcase button on and rebuilds the pluralised text.
                OnPropertyChanged(nameof(IsGoToShowcaseEnabled));
                OnPropertyChanged(nameof(CertText));
                OnPropertyChanged(nameof(CertCount));
            }
        }

        /// <summary>
        /// Текст сертификатов
        /// </summary>
        public string CertText => $"Доступно {PluralisationHelper.GetPluralisationPhrase(CertCount, PluralisationWordsBase.CertCounts)}.";

        /// <summary>
        /// Код активации сертификата
        /// </summary>
        public string ActivationCode
        {
            get
            {
                return _activationCode;
            }
            set
            {
                if (string.Equals(_activationCode, value))
                    return;

                _activationCode = value;
                OnPropertyChanged(nameof(ActivationCode));
                // Validation runs on every accepted change to the code, including changes made by
                // ActivateCommand and Clear.
                CheckIsCodeValid();
            }
        }

        /// <summary>
        /// Переход на страницу
        /// </summary>
        /// <param name="objParam">Параметры</param>
        /// <returns></returns>
        public override Task OnNavigateTo(object objParam = null)
        {
            // The open event is logged before the base call, which yields and then finishes
            // navigation.
            _analytics.LogEvent("open_activation_code");
            return base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// Проверка валидности кода
        /// </summary>
        private bool CheckIsCodeValid()
        {
            // While the button is enabled, no check is done and the code counts as valid. This is
            // why typing into a fresh field never shows an error.
            if (IsButtonEnabled)
                return true;

            // Null, empty or whitespace-only input fails. SetUnsuccessValues logs a failure event
            // and shows the error state, and then the message is replaced by the empty-code text.
            // The button stays disabled.
            if (string.IsNullOrWhiteSpace(ActivationCode))
            {
                SetUnsuccessValues();
                MistakeText = "Необходимо ввести код";
                IsButtonEnabled = false;
                return false;
            }

            // Any non-blank code clears the error and re-enables the button. This is how the
            // button comes back after a failed attempt once the user edits the code.
            MistakeText = string.Empty;
            IsErrorVisible = false;
            IsButtonEnabled = true;
            CodeState = TextBoxState.Normal;
            return true;
        }

        /// <summary>
        /// Комманда активации кода
        /// </summary>
        public ICommand ActivateCommand => new ActionCommand(async () =>
        {
            // Disabling the button first makes CheckIsCodeValid do the full check instead of
            // returning early. It also blocks repeated taps while the request runs.
            IsButtonEnabled = false;

            // A blank code returns here, before ActionWaiting is set and before the certificate
            // count is reloaded.
            if (!CheckIsCodeValid())
                return;

            ActionWaiting = true;
            try
            {
                // Example: " ab12 " becomes "AB12". If this changes the text, the setter runs
                // CheckIsCodeValid again, and with the button disabled it re-enables the button
                // before the request is sent.
                ActivationCode = ActivationCode.Trim().ToUpper();
                await _activationCodeService.ActivateCode(ActivationCode);
                // Only a successful activation reaches these sends. They ask other views to
                // refresh their content and the showcase certificate count.
                _eventBusManager.Send(new SchoolBagToUpdateMessage { IsRefresh = true });
                _eventBusManager.Send(new UpdateShowcaseCertCountMessage());

                _analytics.LogEvent("activation_code", new Dictionary<string, string>
                {
                    {"success", "true"}
                });
                
                // On success the field returns to the normal state and the button is enabled again
                // for another code.
                IsSuccess = true;
                CodeState = TextBoxState.Normal;
                IsButtonEnabled = true;
            }
            catch (LoseConnectionException exception)
            {
                // A lost connection is shown as a notification and the field gets the generic
                // error text. It is not logged.
                _eventBusManager.Send(new ShowNotificationMessage { NotificationMessage = exception.Message });
                SetUnsuccessValues();
            }
            catch (ActivateCodeException exception)
            {
                _logger.Error(exception);
                // The activation service's own message is shown to the user in place of the
                // generic text.
                SetUnsuccessValues(exception.Message);
            }
            catch (Exception exception)
            {
                // Any other exception is logged and shows the generic error text.
                _logger.Error(exception, "Ошибка активации кода");
                SetUnsuccessValues();
            }

            // The count is reloaded after success and after every caught failure. Its own errors
            // are only written at debug level, so they never change the outcome shown for the
            // code.
            try
            {
                CertCount = await _networkService.GetCertificates();
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }

            // Reached on every path past validation, because both try blocks catch all exceptions.
            ActionWaiting = false;
        });

        /// <summary>
        /// Команда открытия вкладки "Моя парта"
        /// </summary>
        public ICommand GoToSchoolbag => new ActionCommand(() =>
        {
            // Opens the schoolbag page, for example after a successful activation.
            _navigationService.Navigate<SchoolbagPageViewModel>();
        });
        
        /// <summary>
        /// Команда открытия вкладки "Витрина"
        /// </summary>
        public ICommand GoToShowcase => new ActionCommand(() =>
        {
            // Opens the showcase page; the view enables this only when CertCount is above zero.
            _navigationService.Navigate<ShowcasePageViewModel>();
        });

        /// <summary>
        /// Назначение ошибок при активации
        /// </summary>
        private void SetUnsuccessValues(string message = null)
        {
            // Every call records a failed activation, including the empty-code case from
            // CheckIsCodeValid.
            _analytics.LogEvent("activation_code", new Dictionary<string, string>
            {
                {"success", "false"}
            });
            
            // A null message falls back to the generic activation error text.
            MistakeText = message ?? "Ошибка активации кода";
            IsSuccess = false;
            IsErrorVisible = true;
            // Leaves IsButtonEnabled unchanged, so after a failed request the button stays
            // disabled until the code is edited.
            CodeState = TextBoxState.Error;
        }

        /// <summary>
        /// Сброс данных
        /// </summary>
        public override void Clear()
        {
            CodeState = TextBoxState.Normal;
            // Setting the code runs CheckIsCodeValid. When the button is enabled, that check
            // returns at once and raises no error.
            ActivationCode = string.Empty;
            IsSuccess = false;
            IsErrorVisible = false;
            // The button is enabled last, so later edits skip validation until ActivateCommand
            // disables it again.
            IsButtonEnabled = true;
        }
    }
}
