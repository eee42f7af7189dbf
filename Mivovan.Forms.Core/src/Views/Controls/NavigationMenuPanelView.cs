/*
 * A Grid that slides horizontally: open means a TranslationX of 0.01, closed means minus its own
 * width, and each move animates over 100 ms. SwipeIsOpen toggles between the two states and
 * SetHidden forces the closed state, each returning the animation task.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class NavigationMenuPanelView : Grid
    {
        private bool _isOpen;

        public NavigationMenuPanelView()
        {

        }

        /// <summary>
        /// When open, the field is flipped without the setter, the hide animation starts and the
        /// closed offset is applied. When closed, the show animation starts first and the setter
        /// then applies the open offset.
        /// </summary>
        public Task SwipeIsOpen()
        {
            Task task;
            if (IsOpen)
            {
                _isOpen = !_isOpen;
                task = HidePanel();
                UpdateTranslateState();
            }
            else
            {
                task = ShowPanel();
                IsOpen = !IsOpen;
            }
            return task;
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                {
                    return;
                }
                _isOpen = value;
                UpdateTranslateState();
            }
        }

        public Task SetHidden()
        {
            IsOpen = false;
            var task = HidePanel();
            UpdateTranslateState();
            return task;
        }

        /// <summary>
        /// Example: with Width 300, closed gives TranslationX -300 and open gives 0.01.
        /// </summary>
        private void UpdateTranslateState() => TranslationX = IsOpen ? 0.01 : -this.Width;

        private async Task ShowPanel() =>
            await this.TranslateTo(0.01, 0, 100);

        private async Task HidePanel()
        {
            await this.TranslateTo(-this.Width, 0, 100);
        }
    }
}
