using System.Windows.Input;

namespace BelreRen.Classes
{
    /// <summary>
    /// A command that can notify when its can execute state changes.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        void NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A command with a typed parameter.
    /// </summary>
    public interface IRelayCommand<in T> : IRelayCommand
    {
        bool CanExecute(T parameter);

        void Execute(T parameter);
    }
}
