using System.Windows.Input;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// View модель элнемента меню
    /// </summary>
    public class MenuItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Иконка пункта меню
        /// </summary>
        private string _iconSource;

        /// <summary>
        /// Название пункта меню
        /// </summary>
        private string _title;
        
        /// <summary>
        /// Флаг на выбраность страницы
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Команда открытия страницы
        /// </summary>
        private ICommand _openCommand;

        /// <summary>
        /// Иконка пункта меню
        /// </summary>
        public string IconSource
        {
            get
            {
                return _iconSource;
            }
            set
            {
                // Skips the change notification when the value is unchanged, so bound views are
                // not refreshed for nothing. string.Equals treats two nulls as equal.
                if (string.Equals(_iconSource, value))
                    return;

                _iconSource = value;
                OnPropertyChanged(nameof(IconSource));
            }
        }

        /// <summary>
        /// Название пункта меню
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Флаг на выбраность страницы
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Notifies only on a real change, so a menu that resets every item's selection
                // does not redraw items whose state stays the same.
                if (_isSelected == value)
                    return;

                _isSelected = value;
                // The name is passed as a literal here. Renaming the property means editing this
                // string too, or bindings stop updating.
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Команда открытия страницы
        /// </summary>
        public ICommand OpenCommand
        {
            get
            {
                return _openCommand;
            }
            set
            {
                // Object.Equals, so assigning the same command instance again raises no
                // notification.
                if (Equals(_openCommand, value))
                    return;

                _openCommand = value;
                OnPropertyChanged(nameof(OpenCommand));
            }
        }
    }
}
