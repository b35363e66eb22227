using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Controls.CAN.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Melmevo.WPF.Controls.CAN.Properties;
using Resources = Melmevo.DataSource.Resources;

namespace Melmevo.WPF.Controls.CAN.Controls
{
    /// <summary>
    /// The main view model for the CAN decode signal Explorer
    /// </summary>
    public class ExplorerControlViewModel : ObservableRecipient, IRecipient<ExplorerSelectionChangedMessage>, IRecipient<HideSignalEditorMessage>, IRecipient<ResetMessage>, IRecipient<UpdateMaximumSignalsAllowedMessage>, IRecipient<UpdateSelectedSignalsCountMessage>
    {
        /// <summary>
        /// The backing fields are set through SetProperty so bound views are notified of changes.
        /// </summary>
        private TreeNodeModel signalsCollectionBackingField;
        private CanFdFullSignal explorerSelectedSignalBackingField;
        private bool isEditEnabledBackingField;
        /// <summary>
        /// This is the starting minimum width of the panel.
        /// </summary>
        private double minimumWidthBackingField = 300;
        /// <summary>
        /// User-defined signals are added to the tree unless this flag is turned off.
        /// </summary>
        private bool addUserDefinedSignalsToTreeViewBackingField = true;
        private bool canAddNewSignal = true;
        private int currentSignalCount;
        private int maximumSignalCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExplorerControlViewModel"/> class.
        /// </summary>
        public ExplorerControlViewModel()
        {
            // Register all IRecipient message handlers implemented by this instance.
            this.Messenger.RegisterAll(this);
        }

        /// <summary>
        /// Gets the load database command.
        /// </summary>
        public RelayCommand LoadDatabase => new RelayCommand(LoadDbcRefFile);

        /// <summary>
        /// Gets the add new user signal command.
        /// </summary>
        public RelayCommand AddNewUserSignal => new RelayCommand(AddNewUserSignalExecute);

        /// <summary>
        /// Gets the edit user signal command
        /// </summary>
        public RelayCommand EditUserSignal => new RelayCommand(EditUserSignalExecute);

        /// <summary>
        /// Gets or sets a value indicating whether this instance can add new signal.
        /// </summary>
        public bool CanAddNewSignal
        {
            get => this.canAddNewSignal;
            set => this.SetProperty(ref this.canAddNewSignal, value);
        }

        /// <summary>
        /// Gets or sets the current signal count.
        /// </summary>
        public int CurrentSignalCount
        {
            get => this.currentSignalCount;
            set => this.SetProperty(ref this.currentSignalCount, value);
        }

        /// <summary>
        /// Gets or sets the maximum signal count.
        /// </summary>
        public int MaximumSignalCount
        {
            get => this.maximumSignalCount;
            set => this.SetProperty(ref this.maximumSignalCount, value);
        }

        /// <summary>
        /// Gets or sets the signals collection.
        /// </summary>
        public TreeNodeModel SignalsCollection
        {
            // The root node is created on first access, so this getter never returns null.
            get => this.signalsCollectionBackingField ?? (this.signalsCollectionBackingField = new TreeNodeModel { Name = "root" });
            set => this.SetProperty(ref this.signalsCollectionBackingField, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is edit enabled.
        /// </summary>
        public bool IsEditEnabled
        {
            get => this.isEditEnabledBackingField;
            set => this.SetProperty(ref this.isEditEnabledBackingField, value);
        }

        /// <summary>
        /// Gets or sets the minimum width.
        /// </summary>
        public double MinimumWidth
        {
            get => this.minimumWidthBackingField;
            set => this.SetProperty(ref this.minimumWidthBackingField, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [add user defined signals to tree view].
        /// </summary>
        public bool AddUserDefinedSignalsToTreeView
        {
            get => this.addUserDefinedSignalsToTreeViewBackingField;
            set => this.SetProperty(ref this.addUserDefinedSignalsToTreeViewBackingField, value);
        }

        /// <summary>
        /// Gets or sets the selected explorer node signal. Set to <see langword="null"/> if selection is
        /// not to a signal.
        /// </summary>
        private CanFdFullSignal ExplorerSelectedSignal
        {
            get => this.explorerSelectedSignalBackingField;
            set => this.SetProperty(ref this.explorerSelectedSignalBackingField, value);
        }

        /// <summary>
        /// Called when selection has changed in the TreeView
        /// </summary>
        /// <param name="message">The message</param>
        public void Receive(ExplorerSelectionChangedMessage message)
        {
            // The selection and edit state are cleared first, so every early return below leaves
            // nothing selected for editing.
            this.IsEditEnabled = false;
            this.ExplorerSelectedSignal = null;

            // Only a signal node can be edited, and ref signals never can. Any other selection, an
            // empty one or a missing one leaves edit disabled.
            if (!(message.Value.AddedItems is IList items) || items.Count < 1 || !(items[0] is SignalModel signal) || signal.Signal.IsRef)
            {
                return;
            }

            var pathArray = SignalsCollection.GetPathArrayTo(signal);
            // Only signals under the user file node can be edited, matched on the first path
            // segment without regard to case.
            if (string.Equals(pathArray[0], Resources.User, StringComparison.InvariantCultureIgnoreCase))
            {
                this.ExplorerSelectedSignal = signal.Signal;
                this.IsEditEnabled = true;
            }
        }

        /// <summary>
        /// Called when the HideSignalEditorMessage is received
        /// </summary>
        /// <param name="message">The message</param>
        public void Receive(HideSignalEditorMessage message)
        {
            // Nothing is changed when no signal came back, when the message carries a token other
            // than 0, or when the editor was discarded.
            if (message.Signal == null || message.Token != 0 || message.GetProperty<bool>("Discard").Item1)
            {
                return;
            }

            if (this.AddUserDefinedSignalsToTreeView)
            {
                this.ManageUserSignal(message.Signal, message.Original);
            }
        }

        /// <summary>
        /// Receives the reset message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Receive(ResetMessage message) => this.ExplorerSelectedSignal = null;

        /// <summary>
        /// Receives the maximum signals allowed message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Receive(UpdateMaximumSignalsAllowedMessage message) => this.MaximumSignalCount = Convert.ToInt32(message.Value);

        /// <summary>
        /// Receives the selected signals count message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Receive(UpdateSelectedSignalsCountMessage message) => this.CurrentSignalCount = message.Value;

        /// <summary>
        /// Called when Add New context menu item is clicked
        /// </summary>
        private void AddNewUserSignalExecute()
        {
            // Sending null asks the editor to create a new signal instead of editing one.
            this.Messenger.Send(EditSignalMessage.Create(null));
        }

        /// <summary>
        /// Called when Edit context menu item is clicked
        /// </summary>
        private void EditUserSignalExecute()
        {
            // This sends whatever is selected, which is null unless a user signal is selected.
            this.Messenger.Send(EditSignalMessage.Create(this.ExplorerSelectedSignal));
        }

        /// <summary>
        /// Loads the DBC or REF file
        /// </summary>
        private void LoadDbcRefFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = $"{Properties.Resources.DbcAndRefFiles} |*.dbc;*.ref|{Properties.Resources.AllFiles} (*.*)|*.*",
                FilterIndex = 0,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "*.dbc",
                Title = Properties.Resources.LoadTitle
            };

            if (dialog.ShowDialog(System.Windows.Application.Current.MainWindow) != true)
            {
                return;
            }

            // The file is loaded before the duplicate check so that its full path can be compared
            // with the loaded files.
            var service = new FileService();
            (var success, List<CanFdFullSignal> signals, FileInfo fileInfo) = service.LoadFile(dialog.FileName);

            // prevent same dbc being loaded twice
            if (SignalsCollection.GetFileModels().Any(f => string.Equals(f.Path, fileInfo?.FullName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            // A failed load leaves the tree unchanged.
            if (!success)
            {
                return;
            }

            this.PopulateSignalsCollection(fileInfo, signals);
        }

        /// <summary>
        /// Populates the signals collection
        /// </summary>
        /// <param name="fileInfo">File to load</param>
        /// <param name="signals">List of loaded signals</param>
        private void PopulateSignalsCollection(FileInfo fileInfo, List<CanFdFullSignal> signals)
        {
            var fileNameNoExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);
            var existingFile = SignalsCollection.GetFileModelMatching(fileNameNoExtension);

            if (existingFile != null)
            {
                var extensionToMatch = Path.GetFileName(existingFile.Path);
                fileNameNoExtension = Path.GetFileName(fileInfo.Name);

                // When a file with the same base name is already loaded, the two full file names
                // are compared. If they differ (say Engine.dbc against Engine.ref), the existing
                // node is renamed to its full file name and the new node also keeps its extension,
                // so both stay apart. If they match, the old node is replaced by the new one.
                if (!string.Equals(extensionToMatch, fileNameNoExtension))
                {
                    existingFile.Name = extensionToMatch;
                }
                else
                {
                    SignalsCollection.RemoveFile(existingFile);
                }
            }

            // A file made only of ref signals is shown as a flat list sorted by name. Otherwise
            // there is one message node per distinct Group and Identifier pair. For example,
            // signals on (G1, 0x100), (G1, 0x100) and (G1, 0x200) give two message nodes, the
            // first holding two signals.
            var fileNode = new FileModel
            {
                Name = fileNameNoExtension,
                Children = signals.All(s => s.IsRef)
                            ? new ObservableCollection<TreeNodeModel>(signals.OrderBy(s => s.Name).Select(s => new SignalModel(s)))
                            : new ObservableCollection<TreeNodeModel>(
                                signals.Select(s => new { s.Group, s.Identifier })
                                       .Distinct()
                                       .Select(m => new MessageModel(m.Group, signals.Where(s => s.Group == m.Group && s.Identifier == m.Identifier)))),
                Path = fileInfo.FullName,
                IsExpanded = true
            };

            this.SignalsCollection.Children.Add(fileNode);
            // Other panels are asked to recount their selections now that the tree has more
            // signals.
            this.Messenger.Send(UpdateSelectionCountsMessage.Create());
        }

        /// <summary>
        /// Manages the user defined signal and modifies the signal tree as necessary
        /// </summary>
        /// <param name="newSignal">Signal to amend</param>
        /// <param name="oldSignal">Original signal</param>
        private void ManageUserSignal(CanFdFullSignal newSignal, CanFdFullSignal oldSignal)
        {
            // A null original means this is a new signal rather than an edit, so its start bit is
            // recorded once here.
            if (oldSignal == null)
            {
                newSignal.OriginalStartBit = newSignal.MotorolaLsbToMsb();
            }

            // All user-defined signals share one file node named by the User resource.
            var userFile = SignalsCollection.GetFileModelMatching(Resources.User);
            var updateUserFile = userFile != null;

            // The user file node is created on first use, already holding a message with the new
            // signal.
            if (!updateUserFile)
            {
                userFile = new FileModel
                {
                    Name = Resources.User,
                    Children = new ObservableCollection<TreeNodeModel>
                    {
                        new MessageModel(newSignal.Group, new[] { newSignal })
                    }
                };
                this.SignalsCollection.Children.Add(userFile);
            }

            bool selected = false;
            // For an edit, the old node is removed before the new one is added, so the signal is
            // not listed twice.
            if (oldSignal != null)
            {
                var existingMessage = userFile.GetMessageModelMatching(oldSignal.Identifier);
                var existingNode = existingMessage?.GetSignalModelMatching(oldSignal);

                if (existingNode != null)
                {
                    // The old node's selection state is carried over to its replacement.
                    selected = existingNode.IsSelected;

                    existingMessage.RemoveSignal(existingNode);
                    // A message left with no signals is removed so that no empty node stays in the
                    // tree.
                    if (!existingMessage.Children.Any())
                    {
                        userFile.RemoveMessage(existingMessage);
                    }
                }
            }

            var messageModel = userFile.GetMessageModelMatching(newSignal.Identifier);
            if (messageModel == null)
            {
                userFile.Children.Add(new MessageModel(newSignal.Group, new[] { newSignal }));
            }
            else
            {
                // A user file created just above already holds a message with this signal, so it
                // is found here and must not get the signal a second time. A signal is added only
                // to a user file that existed before this call.
                if (updateUserFile)
                {
                    messageModel.Children.Add(
                        new SignalModel(newSignal) { IsSelected = selected });
                }
            }

            // The node is looked up across the whole tree after the add, so the path refers to the
            // node now in place.
            var signalModel = this.SignalsCollection.GetSignalModelMatching(newSignal);
            // The path runs from the user file to the new signal node, with the Custom resource
            // used as its first segment.
            var signalPath = userFile.GetPathArrayTo(
                signalModel,
                Resources.Custom);

            // Other panels are told about the added or edited signal, along with its tree path and
            // selection flag.
            var wrapper = CanSignalWrapper.Create(newSignal, false);
            var msg = SignalSelectionMessage.Create(wrapper);
            msg.SignalSelected = wrapper.IsSelected;
            msg.SetSignalPath(signalPath);

            this.Messenger.Send(msg);
        }
    }
}
