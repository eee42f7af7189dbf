/*
 * Opened with a ContextMenuItemsList, the page exposes that list's MenuAction entries as Commands
 * so the view can bind to them. A parameter of any other type leaves the previous entries in
 * place. The page name stays empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Services;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Context menu: lists the entries of the ContextMenuItemsList it is opened with.
    /// </summary>
    public class ContextMenuPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Starts as an empty list, so a binding finds no entries rather than null before the first
        /// navigation.
        /// </summary>
        private IList<MenuActionModel> _commands = new List<MenuActionModel>();

        public ContextMenuPageViewModel(INavigationService navigationService, IAnalytics analytics)
            : base(navigationService, analytics)
        {
        }

        public override string PageName { get; } = "";

        public IList<MenuActionModel> Commands
        {
            get { return _commands; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: only the same
                // list instance is skipped.
                if (Equals(_commands, value))
                    return;

                _commands = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnNavigateTo(object objParam = null)
        {
            if (objParam is ContextMenuItemsList menuItems)
                Commands = menuItems.MenuAction;

            await base.OnNavigateTo(objParam);
        }
    }
}
