/*
 * Toolbar item holding a command and its position; the creator sets both, since the constructor
 * assigns nothing.
 */
using System.Windows.Input;
using Mivovan.ViewModels.Helpers;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;

namespace Mivovan.ViewModels.PageViewModel.ToolbarItems
{
    public class DebugToolbarViewModel: IToolbarItem
    {
        public ICommand DebugCommand { get; set; }
        public ToolbarItemPosition Position { get; set; }
       
        public DebugToolbarViewModel()
        {
        
        }
    }
}
