using System.Threading.Tasks;
using System.Windows.Input;
using Mivovan.Core.Services;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Modal card of a book item: shows the item and passes its open, download and delete commands
    /// on.
    /// </summary>
    public class BookCardPageViewModel : BasePageViewModel
    {
        private BookItemViewModel _book;

        public BookCardPageViewModel(INavigationService navigationService, IAnalytics analytics)
            : base(navigationService, analytics)
        {
        }

        /// <summary>
        /// The title is shown in the card itself, so the modal header stays empty.
        /// </summary>
        public override string PageName { get; } = "";

        public BookItemViewModel Book
        {
            get { return _book; }
            set
            {
                if (Equals(_book, value))
                    return;

                _book = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OpenBookCommand));
                OnPropertyChanged(nameof(DownloadBookCommand));
                OnPropertyChanged(nameof(DeleteBookCommand));
                OnPropertyChanged(nameof(IsEris));
                OnPropertyChanged(nameof(IsTeplohod));
            }
        }

        public ICommand OpenBookCommand => Book?.OpenBookCommand;
        public ICommand DownloadBookCommand => Book?.DownloadBookCommand;
        public ICommand DeleteBookCommand => Book?.DeleteBookCommand;

        /// <summary>
        /// Partner content marks, told apart by the reading address the same way Html5Content
        /// does: "path=" for Eris (Calnorex), "endpoint=" for Teplohod (Syratix).
        /// </summary>
        public bool IsEris => Book?.OnlineReadingUrl?.Contains("path=") == true;
        public bool IsTeplohod => Book?.OnlineReadingUrl?.Contains("endpoint=") == true;

        /// <summary>
        /// The parameter is the book item that was tapped.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            if (objParam is BookItemViewModel book)
                Book = book;

            await base.OnNavigateTo(objParam);
        }
    }
}
