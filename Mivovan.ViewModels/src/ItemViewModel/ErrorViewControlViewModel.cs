/*
 * Holds the message, button caption and button command for an error view; pressing the button
 * raises ErrorViewButtonPressed so the owning code can react.
 */
using System;
using Mivovan.ViewModels.Helpers;

namespace Mivovan.ViewModels.ItemViewModel
{
    public class ErrorViewControlViewModel : BaseViewModel
    {
        private string _errorText;
        private string _resetText;
        private ActionCommand _errorViewButtonCommand;
        /// <summary>
        /// A public delegate field, not an event: outside code can invoke it directly, and
        /// assigning it with = replaces every handler already attached.
        /// </summary>
        public EventHandler ErrorViewButtonPressed;

        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        public string ResetText
        {
            get => _resetText;
            set
            {
                if (string.Equals(_resetText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resetText = value;
                OnPropertyChanged(nameof(ResetText));
            }
        }

        public ActionCommand ErrorViewButtonCommand
        {
            get => _errorViewButtonCommand;
            set
            {
                if (Equals(_errorViewButtonCommand, value))
                {
                    return;
                }

                _errorViewButtonCommand = value;
                OnPropertyChanged(nameof(ErrorViewButtonCommand));
            }
        }

        public ErrorViewControlViewModel()
        {
            ErrorViewButtonCommand=new ActionCommand(OnReloadCommand);
        }

        private void OnReloadCommand()
        {
            // With no handler attached nothing happens; handlers get a null sender and a fresh
            // EventArgs, so they cannot tell which view raised it.
            ErrorViewButtonPressed?.Invoke(null, new EventArgs());
        }
    }
}
