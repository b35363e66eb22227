/*
 * Holds the message and title shown by a text message dialog and supplies a command that closes
 * that dialog through the dialog service.
 */
namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.CodeDom.Compiler;
    using Melmevo.Core;
    using Melmevo.WPF.Utilities;

    [DialogView("VBOXFileProcessor.exe", "VBOXFileProcessor.TextMessageDialog")]
    public class TextMessageDialogViewModel
    {
        private MelmevoCommand closeCommand;

        public string Message { get; private set; }

        public string Title { get; private set; }

        public TextMessageDialogViewModel(string message, string title = "")
        {
            this.Message = message;
            // A null or empty title falls back to "Message", so the dialog always has a heading.
            this.Title = string.IsNullOrEmpty(title) ? "Message" : title;
        }

        /// <summary>
        /// The command is built on first read and reused afterwards.
        /// </summary>
        [CLSCompliant(false)]
        public MelmevoCommand CloseCommand => this.closeCommand ?? (this.closeCommand = new Melmevo.Core.Win.MelmevoCommand(this.Close, this.CanClose));

        private bool CanClose(object parameter)
        {
            return true;
        }

        private void Close(object parameter)
        {
            // Closes the dialog bound to this view model, passing true.
            DialogService.MyInstance.CloseDialog(this, true);
        }
    }
}
