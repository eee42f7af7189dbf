/*
 * Describes a menu entry; each read of ActionCommand wraps the current Action in a new, always
 * executable ActionCommand.
 */
using System;
using System.Windows.Input;

namespace Mivovan.ViewModels.Helpers
{
    public class MenuActionModel
    {
        public string Name { get; set; }

        public Action Action { get; set; }

        public string ImageSource { get; set; }

        public ICommand ActionCommand
        {
            get
            {
                return new ActionCommand(Action);
            }
        }
    }
}
