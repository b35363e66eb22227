// Stand-in for the QuaneniaSoftware SyntaxEditor's EditorCommands: the editor's commands, each taking the view it acts on.
using System;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public static class EditorCommands
    {
        /// <summary>Opens the completion list of the view's language (its <see cref="CompletionProviderBase"/> service).</summary>
        public static ICommand RequestIntelliPromptCompletionSession { get; } = new ViewCommand(
            view => GetCompletionProvider(view) != null,
            view => GetCompletionProvider(view).RequestSession(view, false));

        private static CompletionProviderBase GetCompletionProvider(IEditorView view) =>
            view?.SyntaxEditor?.Document?.Language?.GetService<CompletionProviderBase>();

        private sealed class ViewCommand : ICommand
        {
            private readonly Func<IEditorView, bool> canExecute;
            private readonly Action<IEditorView> execute;

            public ViewCommand(Func<IEditorView, bool> canExecute, Action<IEditorView> execute)
            {
                this.canExecute = canExecute;
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter) => this.canExecute(parameter as IEditorView);

            public void Execute(object parameter)
            {
                if (this.CanExecute(parameter))
                {
                    this.execute((IEditorView)parameter);
                }
            }
        }
    }
}
