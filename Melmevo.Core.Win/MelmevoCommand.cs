using System;
using System.Windows.Input;

namespace Melmevo.Core.Win
{
    /// <summary>
    /// The WPF command: CanExecuteChanged follows the command manager, so buttons re-check
    /// whenever WPF asks commands to requery (CommandManager.InvalidateRequerySuggested).
    /// </summary>
    public class MelmevoCommand : Melmevo.Core.MelmevoCommand
    {
        public MelmevoCommand(ICommandOnExecute onExecuteMethod, ICommandOnCanExecute onCanExecuteMethod = null)
            : base(onExecuteMethod, onCanExecuteMethod)
        {
        }

        public override event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public override void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
