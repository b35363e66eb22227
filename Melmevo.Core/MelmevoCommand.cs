using System;
using System.Windows.Input;

namespace Melmevo.Core
{
    /// <summary>
    /// A command that runs a delegate and asks another whether it can run. This base raises
    /// CanExecuteChanged only when told to; the WPF build (Melmevo.Core.Win) also follows
    /// the command manager's requery.
    /// </summary>
    public class MelmevoCommand : ICommand
    {
        public delegate void ICommandOnExecute(object parameter);

        public delegate bool ICommandOnCanExecute(object parameter);

        private readonly ICommandOnExecute execute;
        private readonly ICommandOnCanExecute canExecute;

        public MelmevoCommand(ICommandOnExecute onExecuteMethod, ICommandOnCanExecute onCanExecuteMethod = null)
        {
            execute = onExecuteMethod ?? throw new ArgumentNullException(nameof(onExecuteMethod));
            canExecute = onCanExecuteMethod;
        }

        public virtual event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public virtual void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
