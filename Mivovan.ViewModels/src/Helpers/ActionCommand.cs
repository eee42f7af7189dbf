/*
 * ICommand implementations that run a stored delegate: one takes no parameter, the other casts its
 * parameter to T. Both treat a null can-execute delegate as always executable. Both raise
 * CanExecuteChanged only when CanExecuteDelegate is reassigned, not when its result changes.
 */
using System;
using System.Windows.Input;

namespace Mivovan.ViewModels.Helpers
{
    public class ActionCommand : ICommand
    {
        private readonly Action _action;
        private Func<bool> _canExecute;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public ActionCommand(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public Func<bool> CanExecuteDelegate
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
                OnCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            // The delegate is evaluated on every call, so the result tracks whatever it reads at
            // that moment.
            return CanExecuteDelegate == null || CanExecuteDelegate();
        }

        /// <summary>
        /// Runs the action without checking CanExecute; the parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            _action();
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // Copies the handler first so an unsubscribe between the null check and the call
            // cannot leave it null.
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class ActionCommand<T> : ICommand
    {
        private readonly Action<T> _action;
        private Func<bool> _canExecute;

        public ActionCommand(Action<T> action)
        {
            _action = action;
        }

        public ActionCommand(Action<T> action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public Func<bool> CanExecuteDelegate
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
                OnCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate == null || CanExecuteDelegate();
        }

        public void Execute(object parameter)
        {
            // The parameter must be a T; for a value type such as int, a null parameter makes this
            // cast throw.
            _action((T)parameter);
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
