using System;
using System.Windows.Input;

namespace FeedbackCommon.ViewModels
{
    /// <summary>
    /// Command over an action that gets the command parameter; it can always execute.
    /// </summary>
    class VMCommand : ICommand
    {
        private readonly Action<object> _execute;

        public VMCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
