namespace pelretix.Apps.KeyboardIndicator
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// An ICommand over an execute and a can-execute method. WPF re-queries CanExecute whenever
    /// CommandManager suggests it, so no view model raises CanExecuteChanged itself.
    /// </summary>
    class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public Command(Action<object> execute, Predicate<object> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return this._canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}
