/*
 * Backs one showcase card. Update copies a ShowcaseEntity into bindable text properties and builds
 * a three-part FormattedString for the card label, and GetCommand opens the product page modally
 * with that same entity. Every setter raises PropertyChanged only when the value changes,
 * comparing strings ordinally. Authors also drives MultilineAuthors and Slug also drives the
 * computed SlugIsVisible, so setting one of them can raise two notifications. Update does not fill
 * Id or Slug; they keep whatever callers assign.
 */
using System;
using System.Windows.Input;
using Mivovan.Core;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Network;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.ItemViewModel
{
    public class CatalogsItemViewModel : BaseViewModel, ICatalogsItem
    {
        #region private fields

        private INetworkService _networkService;
        private INavigationService _navigationService;
        private readonly IEventBusManager _busManager;
        /// <summary>
        /// Set by Update and passed unchanged as the navigation parameter in GetMethod; it is null
        /// until Update runs.
        /// </summary>
        private ShowcaseEntity _catalog;
        private ICommand _getCommand;
        private ICommand _confirmCommand;
        private int _id;
        private string _udid;
        private string _nomenklatura;
        private string _sourceMotionId;
        private string _cover;
        /// <summary>
        /// Rebuilt as a new object on each Update from the current Title, MultilineAuthors and
        /// Publisher.
        /// </summary>
        private FormattedString _formattedText;
        private string _slug;
        private string _title;
        private string _authors;
        private string _publisher;
        private string _multilineAuthors;

        #endregion
        #region constructor
        public CatalogsItemViewModel(INavigationService navigationService, INetworkService networkService,
            IEventBusManager busManager)
        {
            _networkService = networkService;
            _navigationService = navigationService;
            _busManager = busManager;
            // Only GetCommand is wired here; ConfirmCommand stays null unless it is assigned from
            // outside.
            GetCommand = new ActionCommand(GetMethod);
        }

        #endregion
        #region API properties



        public ICommand GetCommand
        {
            get { return _getCommand; }
            set
            {
                if (Equals(_getCommand, value))
                {
                    return;
                }

                _getCommand = value;
                OnPropertyChanged(nameof(GetCommand));
            }
        }

        public ICommand ConfirmCommand
        {
            get { return _confirmCommand; }
            set
            {
                if (Equals(_confirmCommand, value))
                {
                    return;
                }

                _confirmCommand = value;
                OnPropertyChanged(nameof(ConfirmCommand));
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Udid
        {
            get { return _udid; }
            set
            {
                // Ordinal comparison means values that differ only in case still count as changes
                // and raise a notification.
                if (string.Equals(_udid, value, StringComparison.Ordinal))
                {
                    return;
                }

                _udid = value;
                OnPropertyChanged(nameof(Udid));
            }
        }

        public string Nomenklatura
        {
            get { return _nomenklatura; }
            set
            {
                if (string.Equals(_nomenklatura, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nomenklatura = value;
                OnPropertyChanged(nameof(Nomenklatura));
            }
        }

        public string SourceMotionId
        {
            get { return _sourceMotionId; }
            set
            {
                if (string.Equals(_sourceMotionId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sourceMotionId = value;
                OnPropertyChanged(nameof(SourceMotionId));
            }
        }

        public string Cover
        {
            get { return _cover; }
            set
            {
                if (string.Equals(_cover, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cover = value;
                OnPropertyChanged(nameof(Cover));
            }
        }

        public FormattedString FormattedText
        {
            get { return _formattedText; }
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

        public string Slug
        {
            get { return _slug; }
            set
            {
                if (string.Equals(_slug, value, StringComparison.Ordinal))
                {
                    return;
                }

                _slug = value;


                // SlugIsVisible has no field of its own, so its change is raised here whenever
                // Slug changes.
                OnPropertyChanged(nameof(SlugIsVisible));
                OnPropertyChanged(nameof(Slug));
            }
        }

        public bool SlugIsVisible
        {
            // True only when BookUtilities classifies the slug as a video; the result is
            // recomputed on every read.
            get { return BookUtilities.GetBookType(Slug) == BookType.Video; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Authors
        {
            get { return _authors; }
            set
            {
                if (string.Equals(_authors, value, StringComparison.Ordinal))
                {
                    return;
                }

                _authors = value;
                OnPropertyChanged(nameof(Authors));
                // Set after _authors, so MultilineAuthors always follows Authors. ", " is replaced
                // before "," so "A, B,C" becomes three lines instead of leaving a leading space. A
                // null value gives a null MultilineAuthors.
                MultilineAuthors = value?.Replace(", ", "\n").Replace(",", "\n");
            }
        }

        public string Publisher
        {
            get { return _publisher; }
            set
            {
                if (string.Equals(_publisher, value, StringComparison.Ordinal))
                {
                    return;
                }

                _publisher = value;
                OnPropertyChanged(nameof(Publisher));
            }
        }

        

        /// <summary>
        /// Has a public setter, but the next change to Authors overwrites it.
        /// </summary>
        public string MultilineAuthors
        {
            get { return _multilineAuthors; }
            set
            {
                if (string.Equals(_multilineAuthors, value, StringComparison.Ordinal))
                {
                    return;
                }

                _multilineAuthors = value;
                OnPropertyChanged(nameof(MultilineAuthors));
            }
        }

        public ShowcaseEntity CatalogsEntity
        {
            get => _catalog;
            set
            {
                // Assigning the same entity again raises nothing.
                if (value == _catalog)
                {
                    return;
                }

                _catalog = value;
                OnPropertyChanged(nameof(CatalogsEntity));
            }
        }
        #endregion

        #region API methods

        #endregion
        #region events

        /// <summary>
        /// Expects a non-null catalog, since catalog.Id is read directly. Each copied property
        /// raises its own change only if its value differs from the one shown before.
        /// </summary>
        public void Update(ShowcaseEntity catalog)
        {
            CatalogsEntity = catalog;

            // The entity's Id becomes a string in Udid; the int Id property is left untouched.
            Udid = catalog.Id.ToString();
            Nomenklatura = catalog.Nomenklatura;
            Cover = catalog.HeadImage;
            Title = catalog.Title;
            // Setting Authors here also fills MultilineAuthors, which the second span below reads,
            // so this line must stay before the spans are built.
            Authors = catalog.Authors;
            Publisher = catalog.PublisherName;

            // The spans read the properties just set, not the entity. Title "T", Authors "A, B"
            // and Publisher "P" give T, a blank line, A and B on two lines, a blank line, then P.
            // A null field becomes an empty line, because interpolation writes null as empty text.
            var formattedString = new FormattedString();
            // Only the title span sets bold and size 12; the author and publisher spans share one
            // colour and use the default font.
            formattedString.Spans.Add(new Span
            {
                Text = $"{ Title }\n\n",
                ForegroundColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12
            });

            formattedString.Spans.Add(new Span
            {
                Text = $"{ MultilineAuthors }\n\n",
                ForegroundColor = Color.FromHex("#6a6a6a")
            });

            formattedString.Spans.Add(new Span
            {
                Text = $"{ Publisher }\n",
                ForegroundColor =Color.FromHex("#6a6a6a")
            });

            // Assigned once, after all spans exist, so bound labels redraw from the finished
            // string.
            FormattedText = formattedString;
        }

        #endregion
        #region private methods

        private void GetMethod()
        {
            // Opens the product page modally, with the entity as the navigation parameter its view
            // model receives.
            _navigationService.NavigateModal<ShowcaseProductPageViewModel>(CatalogsEntity);
        }

        #endregion
    }
}
