/*
 * Shows one showcase product and lets the user add it through the network service. Navigation with
 * a ShowcaseEntity copies the cover image and Nomenklatura and builds styled text from the title,
 * authors and publisher. AddBookCommand then sends Nomenklatura to the network service. Depending
 * on the response, it either updates the catalogue, refreshes a certificate count and closes the
 * modal window, or shows the error as a notification. Analytics records each outcome with the book
 * number and a success flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Services;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    public class ShowcaseProductPageViewModel : BasePageViewModel
    {
        readonly INetworkService _networkService;
        readonly IEventBusManager _busManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts as an empty string, so Cover is not null before the first navigation.
        /// </summary>
        string _cover = "";
        ShowcaseEntity _showcaseEntity;

        FormattedString _formattedText;
        string _nomenklatura;
        private ActionCommand _addBookCommand;

        public ShowcaseProductPageViewModel(INavigationService navigationService,
                                            INetworkService networkService,
                                            IEventBusManager busManager,
                                            ILogger logger,
                                            IAnalytics analytics) : base(navigationService, analytics)
        {
            _networkService = networkService;
            _busManager = busManager;
            _logger = logger;
            AddBookCommand = new ActionCommand(AddBook);
        }

        /// <summary>
        /// Any other parameter, including null, skips the setup, so values from an earlier product
        /// remain. base.OnNavigateTo runs in every case.
        /// </summary>
        public override async Task OnNavigateTo(object param = null)
        {
            if (param != null && param is ShowcaseEntity)
            {
                _showcaseEntity = (ShowcaseEntity)param;
                Cover = _showcaseEntity.HeadImage;
                Nomenklatura = _showcaseEntity.Nomenklatura;
                // Three spans follow. The title comes first in bold black at size 12 with a blank
                // line after it. Authors and publisher follow in grey, each ending in line breaks.
                FormattedString formattedString = new FormattedString();

                formattedString.Spans.Add(new Span()
                {
                    Text = _showcaseEntity.Title + "\n\n",
                    ForegroundColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12
                });

                formattedString.Spans.Add(new Span()
                {
                    Text = _showcaseEntity.Authors + "\n\n",
                    ForegroundColor = Color.FromHex("#6a6a6a")
                });

                formattedString.Spans.Add(new Span()
                {
                    Text = _showcaseEntity.PublisherName + "\n",
                    ForegroundColor = Color.FromHex("#6a6a6a")
                });

                FormattedText = formattedString;
            }

            await base.OnNavigateTo(param);
        }

        public override string PageName => "Каталог";

        public string Cover
        {
            get
            {
                return _cover;
            }
            set
            {
                if (value == _cover)
                {
                    return;
                }
                _cover = value;
                OnPropertyChanged(nameof(Cover));
            }
        }

        public FormattedString FormattedText
        {
            get
            {
                return _formattedText;
            }

            set
            {
                if (Equals(_formattedText, value))
                {
                    return;
                }
                _formattedText = value;
                OnPropertyChanged(nameof(FormattedText));
            }
        }

        public string Nomenklatura
        {
            get
            {
                return _nomenklatura;
            }

            set
            {
                // Case-insensitive, so a number differing only in letter case is neither stored
                // nor announced.
                if (string.Equals(_nomenklatura, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _nomenklatura = value;
                OnPropertyChanged(nameof(Nomenklatura));
            }
        }

        public ActionCommand AddBookCommand
        {
            get
            {
                return _addBookCommand;
            }

            set
            {
                if (Equals(_addBookCommand, value))
                {
                    return;
                }
                _addBookCommand = value;
                OnPropertyChanged(nameof(AddBookCommand));
            }
        }

        /// <summary>
        /// Starts AddBookRequest without awaiting it, so the command returns before the network
        /// reply arrives.
        /// </summary>
        private void AddBook()
        {
            AddBookRequest();
        }

        /// <summary>
        /// Success requires a non-null Result whose Success is true. Otherwise a non-null Error is
        /// logged as a failure and its message is shown. A response with neither produces no
        /// analytics, log entry or notification.
        /// </summary>
        private async Task AddBookRequest()
        {
            var responce = await _networkService.ShowcaseAddBook(Nomenklatura);

            if (responce.Result != null && responce.Result.Success == true)
            {
                _analytics.LogEvent("showcase_book_add", new Dictionary<string, string>
                {
                    {"book_num", Nomenklatura },
                    {"success", "true" }
                });
                _logger.Info($"Учебник {Nomenklatura} добавлен в портфель");
                // Tells listeners the catalogue item for this number is now Bought. It then asks
                // for the certificate count update and closes the modal window, in that order.
                _busManager.Send(new CatalogsItemUpdateMessage()
                {
                    Nomenklatura = Nomenklatura,
                    State = ShowcaseState.Bought
                });
                _busManager.Send(new UpdateShowcaseCertCountMessage());
                _busManager.Send(new CloseModalWindowMessage());
            }
            else if (responce.Error != null)
            {
                _analytics.LogEvent("showcase_book_add", new Dictionary<string, string>
                {
                    {"book_num", Nomenklatura },
                    {"success", "false" }
                });
                _logger.Error($"Учебник {Nomenklatura} не добавлен в портфель");
                SendNotificationMessage(responce.Error.Message);
            }
        }
        /// <summary>
        /// Sends the text as a ShowNotificationMessage on the event bus; this class does not
        /// display it itself.
        /// </summary>
        private void SendNotificationMessage(string message)
        {
            _busManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = message
            });
        }
    }
}
