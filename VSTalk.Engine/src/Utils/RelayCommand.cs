/*
 * ICommand implementations that forward Execute and CanExecute to delegates, one taking a
 * reference-typed parameter and one parameterless. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute when it detects input changes
 * rather than on an explicit raise.
 */
using System;
using System.Windows.Input;

namespace VSTalk.Engine.Utils
{
    public class RelayCommand<T> : ICommand where T : class
    {
        readonly Action<T> _execute;
        readonly Predicate<T> _canExecute;

        public RelayCommand( Action<T> execute )
            : this( execute, null )
        { }

        public RelayCommand( Action<T> execute, Predicate<T> canExecute )
        {
            // Rejecting a null action here lets Execute call it without checking.
            if( execute == null )
                throw new ArgumentNullException( "execute" );

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute( object parameter )
        {
            // A missing predicate means always enabled. A parameter that is not a T reaches the
            // predicate as null because of the as cast.
            return _canExecute == null || _canExecute( parameter as T );
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute( object parameter )
        {
            // The same cast applies here, so a wrong-typed parameter runs the action with null.
            _execute( parameter as T );
        }
    }

    public class RelayCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public RelayCommand( Action execute )
            : this( execute, null )
        { }

        public RelayCommand( Action execute, Func<bool> canExecute )
        {
            if( execute == null )
                throw new ArgumentNullException( "execute" );

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute( object parameter )
        {
            // The command parameter is ignored; only the parameterless predicate decides.
            return _canExecute == null || _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute( object parameter )
        {
            _execute();
        }
    }
}
