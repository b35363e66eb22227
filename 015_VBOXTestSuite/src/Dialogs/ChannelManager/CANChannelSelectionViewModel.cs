/*
 * Builds the tree shown by a CAN signal selection dialog and keeps its own record of which signals
 * are selected. The constructor keys a dictionary of selection flags by group plus signal name. It
 * then groups the signals into message nodes by identifier and group, and marks a message red with
 * a not-found suffix when none of its signals is enabled. Selection changes arrive through the
 * weak reference messenger; each one updates the dictionary, recounts the selected entries and
 * passes the count to a callback that the window assigns once loaded. OK and Cancel close the
 * dialog through the dialog service with true or false.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource.CanFd;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using VBOXTestSuite.Properties;
using QuaneniaSoftware.Windows.Controls.Docking;
using Melmevo.WPF.Controls.CAN.Messages;
using System.Windows.Controls;

namespace VBOXTestSuite.Dialogs.ChannelManager;

[DialogView(typeof(CANChannelSelectionWindow))]
public class CANChannelSelectionViewModel : INotifyPropertyChanged
{
    public CANChannelSelectionViewModel(IEnumerable<AscFileSignal> signals)
    {
        // Keys join group and name with no separator. ToDictionary throws if two signals produce
        // the same key.
        selections = signals.ToDictionary(
            c => c.Signal.Group + c.Signal.Name,
            d => d.IsSelected);

        root = new TreeNodeModel
        {
            Name = "root"
        };
        // OrderBy on !IsEnabled puts enabled signals first, because false sorts before true.
        // GroupBy keeps first-appearance order, so any message with an enabled signal is listed
        // before the fully disabled messages.
        foreach (var msg in signals.OrderBy(c => !c.IsEnabled).GroupBy(c => (c.Signal.Identifier, c.Signal.Group)))
        {
            // A message counts as disabled only when every one of its signals is disabled; it then
            // gets the red foreground, the suffix, and IsEnabled false on each signal node.
            var isDisabled = msg.All(c => !c.IsEnabled);
            var msgModal = new MessageModel
                           {
                               Name = msg.Key.Group + (isDisabled ? $" ({VBOXTestSuite.Properties.Resources.CANDataSelectionDataNotFound})" : string.Empty),
                               IsExpanded = true,
                               Identifier = (uint)msg.Key.Identifier,
                               Foreground = isDisabled ? Brushes.Red : Brushes.Black
                           };

            // The "as" cast passes null for any signal that is not a CanFdFullSignal.
            msg.Select(c => new SignalModel(c.Signal as CanFdFullSignal)
                          {
                              IsChecked = c.IsSelected,
                              IsEnabled = !isDisabled
                          })
                .ForEach(node => msgModal.Children.Add(node));

            Root.Children.Add(msgModal);
        }

        PropertyChanged.Raise(this, nameof(Root), false);

        // After registration, this instance receives every SignalSelectionMessage sent on the
        // default messenger for as long as it stays alive.
        WeakReferenceMessenger.Default.Register<SignalSelectionMessage>(this, SignalSelectionMade);

        // The maximum is the number of dictionary keys, and the current count is the number of
        // keys whose flag is true. For example, 5 signals with 2 selected gives 5 and 2.
        MaximumSignalCount = selections.Count;
        CurrentSignalCount = selections.Count(c => c.Value);
    }


    /// <summary>
    /// A message with a null group or name, or with an unknown key, leaves the dictionary
    /// unchanged, but the count is still recomputed and the callback is still invoked. The callback
    /// must therefore be assigned before any message arrives.
    /// </summary>
    private void SignalSelectionMade(object recipient, SignalSelectionMessage message)
    {
        if (message.Value?.Signal?.Group is not null)
        {
            if (message.Value?.Signal?.Name is not null)
            {
                var key = message.Value.Signal.Group + message.Value.Signal.Name;
                if (selections.ContainsKey(key))
                {
                    selections[key] = message.Value.IsSelected;
                }
            }
        }

        CurrentSignalCount = selections.Count(c => c.Value);
        ChangeCurrentSignalCountMethod(CurrentSignalCount);
    }

    private readonly TreeNodeModel root;

    public TreeNodeModel Root => root;

    /// <summary>
    /// Reads the message-driven dictionary, not the tree nodes' IsChecked. Returns false for a
    /// signal whose key is absent.
    /// </summary>
    public bool IsSelected(CanFdFullSignal signal)
    {
        var key = signal.Group + signal.Name;
        return selections.ContainsKey(key) && selections[key];
    }

    readonly Dictionary<string, bool> selections;
    /// <summary>
    /// Assigned by CANChannelSelectionWindow when it loads; it forwards the new count to the
    /// explorer control.
    /// </summary>
    internal Action<int> ChangeCurrentSignalCountMethod;
    private MelmevoCommand okCommand;

    /// <summary>
    /// Created lazily on first read and reused after that. CanOK always allows execution.
    /// </summary>
    public MelmevoCommand OKCommand
    {
        get
        {
            if (okCommand == null)
            {
                okCommand = new Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
            }
            return okCommand;
        }
    }

    private bool CanOK(object parameter)
    {
        return true;
    }

    private void OnOK(object parameter)
    {
        // Closes with a true result, so callers can read the selections through IsSelected.
        DialogService.MyInstance.CloseDialog(this, true);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private MelmevoCommand cancelCommand;

    public MelmevoCommand CancelCommand
    {
        get
        {
            if (cancelCommand == null)
            {
                cancelCommand = new Melmevo.Core.Win.MelmevoCommand(OnCancel, CanCancel);
            }
            return cancelCommand;
        }
    }

    private bool CanCancel(object parameter)
    {
        return true;
    }

    private void OnCancel(object parameter)
    {
        // Closes with a false result.
        DialogService.MyInstance.CloseDialog(this, false);

    }

    private int currentSignalCount;

    /// <summary>
    /// Raises a change notification only when the value actually differs.
    /// </summary>
    public int CurrentSignalCount
    {
        get { return currentSignalCount; }
        set
        {
            if (currentSignalCount != value)
            {
                currentSignalCount = value;
                PropertyChanged.Raise(this, "CurrentSignalCount");
            }
        }
    }

    private int maximumSignalCount;

    public int MaximumSignalCount
    {
        get { return maximumSignalCount; }
        set
        {
            if (maximumSignalCount != value)
            {
                maximumSignalCount = value;
                PropertyChanged.Raise(this, "MaximumSignalCount");
            }
        }
    }
}
