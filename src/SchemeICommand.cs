/*
 * ICommand that wraps a delegate taking the command parameter and an optional parameterless
 * predicate. Execute checks the predicate again, so a direct Execute call is blocked as well when
 * the predicate is false.
 */
using System;
using System.Windows.Input;

namespace Stokes
{
    public class SchemeICommand : ICommand
    {
        private Action<object> _executeMethod;
        private Func<Boolean> _canExecuteMethod;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }

        public SchemeICommand(Action<object> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public SchemeICommand(Action<object> executeMethod, Func<Boolean> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// The parameter is ignored. Without a predicate, the command can execute whenever an
        /// execute delegate exists.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            if (_canExecuteMethod != null)
            {
                return _canExecuteMethod();
            }

            if (_executeMethod != null)
            { 
                return true;
            }

            return false;
        }

        void ICommand.Execute(object parameter)
        {
            // Checked again here, so callers that skip CanExecute, such as SchemeCanvas, still
            // obey the predicate.
            if (_canExecuteMethod != null && _canExecuteMethod() == false)
                return;

            if (_executeMethod != null)
            {
                _executeMethod(parameter);
            }
        }

    }
}
