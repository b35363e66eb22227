using System.ComponentModel;
using Melmevo.SatGen.Core;

internal partial class ShellViewModel
{
    /// <summary>
    /// The main window is closing: unsaved changes are offered for saving as a new scenario does
    /// (MainViewModel.NewScenario); Cancel, or a save that fails or is cancelled, keeps the window open.
    /// </summary>
    public void OnWindowClosing(CancelEventArgs e)
    {
        if (!this.EditedScenario.IsChanged)
        {
            return;
        }

        switch (Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowQuestion(Melmevo.SatGen.Properties.Resources.MessageBox_UnsavedChanges))
        {
            case MessageResult.Cancel:
                e.Cancel = true;
                break;

            case MessageResult.Yes:
                e.Cancel = !this.ribbonViewModel.SaveScenario();
                break;
        }
    }
}
