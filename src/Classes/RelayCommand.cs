using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BelreRen.Classes
{
    /// <summary>
    /// Represents an command that can relay a command execution to a specified method.
    /// T is the command parameter
    /// </summary>
    /// <seealso cref="BelreRen.Classes.IRelayCommand&lt;T&gt;" />
    public sealed class RelayCommand<T> : IRelayCommand<T>
    {
        /// <summary>
        /// The command execution action.
        /// </summary>
        private readonly Action<T> _execute;

        /// <summary>
        /// The command can execute predicate.
        /// </summary>
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// Occurs when the <see cref="CanExecute(T)" /> cache is invalidated.
        /// </summary>
        private event EventHandler CanExecuteChangedInternal;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}" /> class.
        /// </summary>
        /// <param name="execute">The command execution action.</param>
        /// <exception cref="ArgumentNullException">execute</exception>
        public RelayCommand(Action<T> execute)
            : this(execute, DefaultCanExecute)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}" /> class.
        /// </summary>
        /// <param name="execute">The execute action.</param>
        /// <param name="canExecute">The command can execute predicate.</param>
        /// <exception cref="ArgumentNullException">execute</exception>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when a related changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                CanExecuteChangedInternal += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Notifies subscribers that the event should re-evaluate the command predicate.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default command can execute predicate. Always returns <see langword="true"/>.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns>A <see langword="bool"/> indicating whether or not the command can execute.</returns>
        private static bool DefaultCanExecute(T parameter) => true;

        /// <summary>
        /// Runs the command's logic
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        public void Execute(T parameter) => _execute(parameter);

        /// <summary>
        /// Runs the command's logic
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        public void Execute(object parameter) => _execute(parameter is null ? default : (T)parameter);

        /// <summary>
        /// Gets whether or not the command can run
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>True if the command can be executed, false if otherwise</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) != false;

        /// <summary>
        /// Gets whether or not the command can run
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>True if the command can be executed, false if otherwise</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter) => CanExecute(parameter is null ? default : (T)parameter);
    }

    /// <summary>
    /// Represents a command without a parameter that relays its execution to a specified method,
    /// through a <see cref="RelayCommand{T}" /> that ignores its parameter.
    /// </summary>
    public sealed class RelayCommand : IRelayCommand
    {
        private readonly IRelayCommand _command;

        public RelayCommand(Action execute)
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            _command = new RelayCommand<object>(_ => execute());
        }

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public void NotifyCanExecuteChanged() => _command.NotifyCanExecuteChanged();

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);
    }
}
