/*
 * Holds the text typed into a grid-cell filter dialog and notifies bindings only when that text
 * actually changes. OK and Cancel commands close the dialog through the dialog service with a true
 * or false result. OK is enabled only while the filter text is non-empty.
 */
using Melmevo.Core.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System.ComponentModel;


namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs;


[DialogView(typeof(GridCellFilterDialog))]
public class GridCellFilterDialogViewModel : INotifyPropertyChanged
{
    private string filterText;

    public event PropertyChangedEventHandler PropertyChanged;

    public string FilterText
    {
        get => filterText;
        set
        {
            if (filterText != value)
            {
                filterText = value;
                PropertyChanged.Raise(this, nameof(FilterText));
            }
        }
    }

    private Melmevo.Core.MelmevoCommand cancelCommand;
    /// <summary>
    /// Created on first read and cached in the field, so every binding gets the same command
    /// instance.
    /// </summary>
    public Melmevo.Core.MelmevoCommand CancelCommand => cancelCommand ??= new MelmevoCommand(OnCancel, CanCancel);

    private bool CanCancel(object parameter) => true;

    private void OnCancel(object parameter)
    {
        DialogService.MyInstance.CloseDialog(this, false);
    }

    private Melmevo.Core.MelmevoCommand okCommand;

    public Melmevo.Core.MelmevoCommand OKCommand => okCommand ??= new MelmevoCommand(OnOK, CanOK);

    private void OnOK(object prm)
    {
        DialogService.MyInstance.CloseDialog(this, true);
    }

    /// <summary>
    /// Both null and "" disable OK, but whitespace-only text such as " " still enables it.
    /// </summary>
    private bool CanOK(object prm) => !string.IsNullOrEmpty(filterText);

}
