/*
 * Routes keyboard shortcuts for the host window and runs the startup sequence once the window has
 * loaded. The shortcut handler first filters out busy states and text box editing. It then reads
 * the current modifier keys and picks the first matching branch of a long else-if chain, so the
 * order of the branches decides which shortcut wins. Most branches act on the selected plugin's
 * view model, layout, graph or grid. The startup method restores the culture, registration and
 * layout, optionally opens a settings or data file passed in, and starts an asynchronous update
 * check. The data file waits for plugins to report they have loaded.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Licensing;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using Melmevo.Core.Updater;
using VBOXTestSuite.Dialogs;
using VBOXTestSuite.Dialogs.ChannelManager;
using VBOXTestSuite.Online;
using VBOXTestSuite.Persistence;
using VBOXTestSuite.Properties;
using LicensedPlugin = Melmevo.Licensing.LicensedPlugin;
using MessageBoxHelper = Melmevo.VBOXTestSuite.PluginBase.MessageBoxHelper;
using Resources = VBOXTestSuite.Properties.Resources;

namespace VBOXTestSuite
{
    public partial class HostWindowViewModel : INotifyPropertyChanged, Melmevo.WPF.Utilities.IRibbonWindowViewModel, IRequiredOnlineChannelsProvider, IDisposable, IPluginHostWindowViewModel
    {
        /// <summary>
        /// Dispatches one key press to a host action. Exactly one branch runs. The plain-key
        /// branches such as R, D, G, M, T and Space come after their modified variants, so a
        /// modified key reaches them only when no earlier, more specific branch matched.
        /// </summary>
        internal void ManageShortCutKeyCommands(KeyEventArgs e, RibbonMenuButton layoutButton)
        {
            // While an online run is active or offline data is still loading, every shortcut is
            // ignored, including Enter and Escape in text boxes.
            if (IsOnlineRunningOrOfflineLoading)
            {
                return;
            }

            //typing some thing inside textbox
            if (e.OriginalSource is TextBox)
            {
                //Enter key pressed
                if (e.Key == Key.Return)
                {
                    ((TextBox)e.OriginalSource).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    // Clearing keyboard focus after pushing the binding ensures the committed
                    // value is in the source before focus leaves the box.
                    Keyboard.ClearFocus();

                    // A grid session title being edited inline is taken out of edit mode, so the
                    // title editor closes along with the text box commit.
                    if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                    {
                        if (SelectedPlugin.ViewModel is MultipleRunsTestViewModel multipleRunsTestViewModel)
                        {
                            if (multipleRunsTestViewModel.SelectedGridSession != null && multipleRunsTestViewModel.SelectedGridSession.IsTitleInEditMode)
                            {
                                multipleRunsTestViewModel.SelectedGridSession.IsTitleInEditMode = false;
                            }
                        }
                    }
                    // Focus goes back to the main window so later shortcuts are handled here
                    // instead of by the text box. Enter is not marked handled.
                    mainWindow.Focus();
                }
                //Escape key pressed
                else if (e.Key == Key.Escape)
                {
                    // Escape discards the edit rather than committing it.
                    var txtRange = (TextBox)e.OriginalSource;

                    // UpdateTarget reloads the text box from its bound source first, overwriting
                    // whatever was typed. The focus loss and UpdateSource that follow therefore
                    // write back the original value, not the edited one.
                    txtRange.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                    Keyboard.ClearFocus();
                    txtRange.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

                    // As with Enter, any inline title edit on the selected grid session is ended.
                    if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                    {
                        if (SelectedPlugin.ViewModel is MultipleRunsTestViewModel multipleRunsTestViewModel)
                        {
                            if (multipleRunsTestViewModel.SelectedGridSession != null && multipleRunsTestViewModel.SelectedGridSession.IsTitleInEditMode)
                            {
                                multipleRunsTestViewModel.SelectedGridSession.IsTitleInEditMode = false;
                            }
                        }
                    }
                    mainWindow.Focus();
                    // Escape is marked handled, so no other handler acts on it after the edit is
                    // cancelled.
                    e.Handled = true;
                }
                // Any other key typed into a text box stops here. Letters such as D, G or R then
                // stay ordinary text input and do not toggle panels or the ribbon.
                return;
            }

            if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
            {
                // While the selected plugin's view model reports IsReloadingLonely, no shortcut
                // runs. A null view model counts as not reloading.
                if (selectedPlugin.ViewModel?.IsReloadingLonely ?? false)
                {
                    return;
                }
            }

            // The modifier flags come from the global keyboard state, not from the event. Each
            // flag is true when that modifier is held, whatever other modifiers are also held.
            bool shiftKeyPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool ctrlKeyPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool altKeyPressed = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

            // Ctrl+Right with neither Shift nor Alt is forwarded to the plugin's service, which
            // receives the view model as its argument. Ctrl+Left below works the same way.
            if (e.Key == Key.Right && !shiftKeyPressed && ctrlKeyPressed && !altKeyPressed)
            {
                if (SelectedPlugin?.ViewModel != null)
                {
                    selectedPlugin.ViewModel.GetService().CntlRightArrowKeyPressed(selectedPlugin.ViewModel);
                }
            }
            else if (e.Key == Key.Left && !shiftKeyPressed && ctrlKeyPressed && !altKeyPressed)
            {
                if (SelectedPlugin?.ViewModel != null)
                {
                    selectedPlugin.ViewModel.GetService().CntlLeftArrowKeyPressed(selectedPlugin.ViewModel);
                }
            }
            else if (e.Key == Key.N && ctrlKeyPressed)
            {
                // Ctrl+N clears all sessions, but only when CanClearAll allows it.
                if (CanClearAll(null))
                {
                    // A confirmation dialog is shown only if at least one session of this host is
                    // not file-backed. For example, two sessions that are both files are cleared
                    // without asking. With no sessions, All is true and no dialog appears.
                    if (!SessionsMaster.Instance.GetSessions(HostId).All(c => c.IsFile))
                    {
                        // Cancelling or closing the dialog, meaning any result other than true,
                        // leaves every session in place.
                        if (DialogService.MyInstance.ShowDialog(this, new ClearAllConfirmationDialogViewModel(false)) != true)
                        {
                            return;
                        }
                    }
                    RemoveAllSessions();
                }
            }
            else if (e.Key == Key.O && shiftKeyPressed && ctrlKeyPressed && altKeyPressed)
            {
                // Ctrl+Shift+Alt+O connects online using a file, and only while offline. It must
                // be tested before the plain Ctrl+O branch further down, which ignores Shift and
                // Alt and would otherwise catch this combination.
                if (IsOffline)
                {
                    // The flag is set before connecting so that ConnectOnlineByFile sees file
                    // mode. Charts are disabled for the duration of the connection and re-enabled
                    // afterwards.
                    USEFILEINONLINEMODE = true;
                    EnableOrDisableChart(false);
                    ConnectOnlineByFile();
                    EnableOrDisableChart(true);
                }
            }
            else if (e.Key == Key.R && shiftKeyPressed && ctrlKeyPressed && altKeyPressed)
            {
                if (IsOnline)
                {
                    // Ctrl+Shift+Alt+R cold-starts the active port, and only while online. Plain R
                    // with other modifier combinations falls through to the ribbon toggle below.
                    onlineManager.ColdStartActivePort();
                }
            }
            else if (e.Key == Key.C && shiftKeyPressed && ctrlKeyPressed && altKeyPressed)
            {
                //Start garbage collection
                GC.WaitForPendingFinalizers();
                // Finalizers are drained before the collection is forced.
                GC.Collect();
            }
            else if (e.Key == Key.Q && shiftKeyPressed)
            {
                // Shift+Q opens the mapper dialog whatever Ctrl and Alt are doing, unless an
                // earlier branch matched first.
                DialogService.MyInstance.ShowDialog(this, new NewCanMapperViewModel());
            }
            else if (e.Key == Key.S && shiftKeyPressed && ctrlKeyPressed && altKeyPressed)
            {
                // Ctrl+Shift+Alt+S toggles logging. A true result means logging has just started.
                // A false result means it stopped, and loggedFile may then name the file that was
                // written.
                if (onlineManager.SwitchLogging(out var loggedFile))
                {
                    MessageBoxHelper.ShowMessage("Logging Started");
                }
                else
                {
                    // An empty or null logged path means there is nothing to save, so no dialog
                    // appears.
                    if (!string.IsNullOrEmpty(loggedFile))
                    {
                        var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            if (File.Exists(saveFileDialog.FileName))
                            {
                                // An existing target is deleted first, because File.Copy without
                                // the overwrite flag throws when the destination already exists.
                                File.Delete(saveFileDialog.FileName);
                            }

                            File.Copy(loggedFile, saveFileDialog.FileName);
                        }
                    }
                }
            }
            else if ((e.Key == Key.O && ctrlKeyPressed) || e.Key == Key.F3)
            {
                // Ctrl+O or F3 opens a data file only while offline and when the command allows
                // it. Charts are disabled while the open command runs.
                if (IsOffline && OpenDataFileCommand.CanExecute(null))
                {
                    EnableOrDisableChart(false);
                    OpenDataFileCommand.Execute(null);
                    EnableOrDisableChart(true);
                }
            }
            else if (e.Key == Key.T && ctrlKeyPressed)
            {
                // Ctrl+T selects the empty test. Because this branch comes first, Ctrl+T never
                // reaches the later T branch.
                SelectEmptyTest();
            }
            else if (e.Key == Key.W && ctrlKeyPressed)
            {
                // Ctrl+W closes the selected plugin through its own close command, and only if
                // that command exists and can execute.
                if (SelectedPlugin != null && SelectedPlugin.CloseCommand != null && SelectedPlugin.CloseCommand.CanExecute(null))
                {
                    SelectedPlugin.CloseCommand.Execute(null);
                }
            }
            else if (e.Key == Key.R)
            {
                // Any R press that none of the earlier branches matched toggles the ribbon. The
                // null-conditional call skips the toggle if the command has not been created.
                ToggleRibbonMinimisedCommand?.Execute(null);
            }
            else if (e.Key == Key.OemPlus || e.Key == Key.Add)
            {
                // Plus zooms in whichever view is the current context: the graph or the map. Any
                // other context ignores the key. Minus below mirrors this with the zoom-out
                // commands.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Graph)
                    {
                        if (SelectedPlugin.ViewModel.GraphVM != null && SelectedPlugin.ViewModel.GraphVM.ZoomInCommand != null && SelectedPlugin.ViewModel.GraphVM.ZoomInCommand.CanExecute(null))
                        {
                            SelectedPlugin.ViewModel.GraphVM.ZoomInCommand.Execute(null);
                        }
                    }
                    else if (SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Map)
                    {
                        if (SelectedPlugin.ViewModel.MapVM != null && SelectedPlugin.ViewModel.MapVM.MapZoomInCommand != null && SelectedPlugin.ViewModel.MapVM.MapZoomInCommand.CanExecute(null))
                        {
                            SelectedPlugin.ViewModel.MapVM.MapZoomInCommand.Execute(null);
                        }
                    }
                }
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Graph)
                    {
                        if (SelectedPlugin.ViewModel.GraphVM != null && SelectedPlugin.ViewModel.GraphVM.ZoomOutCommand != null && SelectedPlugin.ViewModel.GraphVM.ZoomOutCommand.CanExecute(null))
                        {
                            SelectedPlugin.ViewModel.GraphVM.ZoomOutCommand.Execute(null);
                        }
                    }
                    else if (SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Map)
                    {
                        if (SelectedPlugin.ViewModel.MapVM != null && SelectedPlugin.ViewModel.MapVM.MapZoomOutCommand != null && SelectedPlugin.ViewModel.MapVM.MapZoomOutCommand.CanExecute(null))
                        {
                            SelectedPlugin.ViewModel.MapVM.MapZoomOutCommand.Execute(null);
                        }

                    }
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 renames the selected grid column when the rename command allows it. Otherwise
                // it starts inline editing of the grid session title, if the title is editable.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (SelectedPlugin.ViewModel is MultipleRunsTestViewModel multipleRunsTestViewModel)
                    {
                        if (multipleRunsTestViewModel.SelectedGridSession != null)
                        {
                            if (multipleRunsTestViewModel.SelectedGridSession.RenameColumnCommand.CanExecute(null))
                            {
                                multipleRunsTestViewModel.SelectedGridSession.RenameColumnCommand.Execute(null);
                            }
                            else
                            {
                                if (multipleRunsTestViewModel.SelectedGridSession.CanEditTitle)
                                {
                                    multipleRunsTestViewModel.SelectedGridSession.IsTitleInEditMode = true;
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Key == Key.L)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    // L resets the current context to None and then opens the layout drop-down
                    // passed in by the caller.
                    selectedPlugin.ViewModel.CurrentContext = LayoutContext.None;
                    layoutButton.IsDropDownOpen = true;
                }
            }
            else if (e.Key == Key.D)
            {
                // D, G, M and T each target one layout context. With Ctrl held the panel is
                // maximised or restored; without Ctrl its visibility is toggled, but only if the
                // layout contains that context.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (ctrlKeyPressed)
                    {
                        selectedPlugin.ViewModel.Layout.MaximiseOrRestore(LayoutContext.Data);
                    }
                    else
                    {
                        selectedPlugin.ViewModel.Layout.ToggleVisibilityOfContextIfExists(LayoutContext.Data);
                    }
                }
            }
            else if (e.Key == Key.G)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (ctrlKeyPressed)
                    {
                        selectedPlugin.ViewModel.Layout.MaximiseOrRestore(LayoutContext.Graph);
                    }
                    else
                    {
                        selectedPlugin.ViewModel.Layout.ToggleVisibilityOfContextIfExists(LayoutContext.Graph);
                    }
                }
            }
            else if (e.Key == Key.M)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (ctrlKeyPressed)
                    {
                        selectedPlugin.ViewModel.Layout.MaximiseOrRestore(LayoutContext.Map);
                    }
                    else
                    {
                        selectedPlugin.ViewModel.Layout.ToggleVisibilityOfContextIfExists(LayoutContext.Map);
                    }
                }
            }
            else if (e.Key == Key.T)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    if (ctrlKeyPressed)
                    {
                        selectedPlugin.ViewModel.Layout.MaximiseOrRestore(LayoutContext.Time);
                    }
                    else
                    {
                        selectedPlugin.ViewModel.Layout.ToggleVisibilityOfContextIfExists(LayoutContext.Time);
                    }
                }
            }
            else if (e.Key == Key.A && ctrlKeyPressed)
            {
                // Ctrl+A toggles selection of all runs in the selected grid session. Empty
                // sessions and online placeholder sessions are skipped.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin && SelectedPlugin.ViewModel is MultipleRunsTestViewModel)
                {
                    if (SelectedPlugin.ViewModel is MultipleRunsTestViewModel multipleRunsTestViewModel && multipleRunsTestViewModel.SelectedGridSession != null
                        && !multipleRunsTestViewModel.SelectedGridSession.IsEmpty && !multipleRunsTestViewModel.SelectedGridSession.OnlineEmptySession)
                    {
                        ResultGridAreaViewModel resultGridAreaViewModel = multipleRunsTestViewModel.SelectedGridSession;
                        // The nullable flag is flipped: true becomes false and false becomes true.
                        // A null value, meaning a mixed selection, becomes false, which clears the
                        // selection.
                        resultGridAreaViewModel.IsAllRunsSelected = multipleRunsTestViewModel.SelectedGridSession.IsAllRunsSelected.HasValue ? !multipleRunsTestViewModel.SelectedGridSession.IsAllRunsSelected.Value : false;
                    }
                }
            }
            else if (e.Key == Key.E && ctrlKeyPressed)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin && SelectedPlugin.ViewModel is MultipleRunsTestViewModel)
                {
                    if (SelectedPlugin.ViewModel is MultipleRunsTestViewModel multipleRunsTestViewModel)
                    {
                        if (multipleRunsTestViewModel.SelectedGridSession != null
                            && multipleRunsTestViewModel.SelectedGridSession != null && !multipleRunsTestViewModel.SelectedGridSession.IsEmpty
                            && !multipleRunsTestViewModel.SelectedGridSession.OnlineEmptySession && multipleRunsTestViewModel.SelectedGridSession.MainGridExportCommand != null
                            && multipleRunsTestViewModel.SelectedGridSession.MainGridExportCommand.CanExecute("csv"))
                        {
                            // Ctrl+E exports the main grid. The same "csv" argument is passed to
                            // both CanExecute and Execute.
                            multipleRunsTestViewModel.SelectedGridSession.MainGridExportCommand.Execute("csv");
                        }
                    }
                }
            }
            else if (e.Key == Key.F4)
            {
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin)
                {
                    PluginViewModelBase selectedPluginViewModel = SelectedPlugin.ViewModel;
                    if (selectedPluginViewModel != null && selectedPluginViewModel.Layout != null)
                    {
                        // F4 walks every LayoutContext value and passes each one to the layout's
                        // show-or-hide call. The two combined contexts, TimeAndMap and
                        // GraphAndMap, are skipped.
                        foreach (LayoutContext context in Enum.GetValues(typeof(LayoutContext)))
                        {
                            if ((context != LayoutContext.TimeAndMap) & (context != LayoutContext.GraphAndMap))
                            {
                                // canBeHidden is true for every context except VideoData. For
                                // VideoData it equals HasVideoFile, so with no video file
                                // VideoData passes false.
                                bool canBeHidden = (context != LayoutContext.VideoData) || selectedPluginViewModel.HasVideoFile;
                                selectedPluginViewModel.Layout.ShowOrHideElementWithContextIfExists(context, canBeHidden);
                            }
                        }
                    }
                }
            }
            else if (e.Key == Key.Space && ctrlKeyPressed)
            {
                // Ctrl+Space signals the file playback wait handle, if one exists, releasing
                // whatever is blocked on it. Adding Alt also switches playback into loop mode.
                filePlayWait?.Set();

                if (altKeyPressed)
                {
                    filePlayInLoopMode = true;
                }
            }
            else if (e.Key == Key.Space)
            {
                // Plain Space marks a gate, and only when exactly one gate is configured for
                // capture. With zero gates, or two or more, the key does nothing.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin && selectedPlugin.ViewModel.MySetting != null
                    && selectedPlugin.ViewModel.MySetting.GatesToBeCaptured != null && selectedPlugin.ViewModel.MySetting.GatesToBeCaptured.Count() == 1)
                {
                    GateInfo gate = selectedPlugin.ViewModel.MySetting.GatesToBeCaptured.First();

                    if (selectedPlugin.ViewModel.MarkGateCommand.CanExecute(gate.Key))
                    {
                        // The single gate's Key is passed as the command parameter to both
                        // CanExecute and Execute.
                        selectedPlugin.ViewModel.MarkGateCommand.Execute(gate.Key);
                    }
                }
            }
            else if (e.Key == Key.X && ctrlKeyPressed)
            {
                // Ctrl+X cuts the graph after the current point. It requires the plugin to have a
                // graph, the graph context to be current and the command to be executable. This
                // branch is tested first, so Ctrl+Shift+X also cuts after.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin && SelectedPlugin.ViewModel.HasGraph && SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Graph && SelectedPlugin.ViewModel.GraphVM.CutAfterCommand.CanExecute(null))
                {
                    SelectedPlugin.ViewModel.GraphVM.CutAfterCommand.Execute(null);
                }
            }
            else if (e.Key == Key.X && shiftKeyPressed)
            {
                // Shift+X without Ctrl cuts the graph before the current point, under the same
                // conditions as the branch above.
                if (SelectedPlugin != null && !SelectedPlugin.IsEmptyOrNotAPlugin && SelectedPlugin.ViewModel.HasGraph && SelectedPlugin.ViewModel.CurrentContext == LayoutContext.Graph && SelectedPlugin.ViewModel.GraphVM.CutBeforeCommand.CanExecute(null))
                {
                    SelectedPlugin.ViewModel.GraphVM.CutBeforeCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Sets IsEnabled on every graph view model of every active plugin that has a graph. Null
        /// plugins and plugins without a graph are skipped. Callers pair false and true around
        /// long-running file or connection work.
        /// </summary>
        private void EnableOrDisableChart(bool enable)
        {
            if (ActivePlugins != null)
            {
                foreach (var plugin in ActivePlugins)
                {
                    if (plugin != null)
                    {
                        if (plugin.ViewModel?.HasGraph == true)
                        {
                            foreach (var graphVM in plugin.ViewModel.GraphVMCollection)
                            {
                                graphVM.IsEnabled = enable;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates the command on first access and returns the same instance on every later access.
        /// </summary>
        public Melmevo.Core.MelmevoCommand CloseValidationCommand
        {
            get
            {
                if (closeValidationCommand == null)
                {
                    closeValidationCommand = new Melmevo.Core.Win.MelmevoCommand(OnCloseValidation, CanCloseValidation);
                }
                return closeValidationCommand;
            }
        }
        private void OnCloseValidation(object parameter)
        {
            // The parameter must be a ValidationMessage, otherwise the cast throws. Removing it
            // from validationMessages closes that message.
            ValidationMessage msg = (ValidationMessage)parameter;
            validationMessages.Remove(msg);
        }

        private bool CanCloseValidation(object parameter)
        {
            // Closing a validation message is never blocked.
            return true;
        }

        /// <summary>
        /// Runs the startup sequence once the main window has loaded. The order matters: the window
        /// reference used by the shortcut handler is stored, registration is resolved before plugin
        /// availability is refreshed, the layout is applied, and an optional file passed in is
        /// opened.
        /// </summary>
        internal void WindowLoaded(Window mainWindow)
        {
            SelectedCulture = Settings.Default.Culture;
            string extension = null;
            bool isConfigFile = false;
            bool isDataFile = false;

            // The file passed in is classified by its lower-cased extension. For example,
            // "Run.VBO" becomes ".vbo" and counts as a data file. A settings-extension match
            // counts as a configuration file. With no file, both flags stay false.
            if (!string.IsNullOrEmpty(configFileNameToLoad))
            {
                extension = Path.GetExtension(configFileNameToLoad);

                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.ToLower(CultureInfo.InvariantCulture);
                }

                isConfigFile = extension == SettingsFileExtension;
                isDataFile = extension == ".vbo" || extension == ".dbn" || extension == ".vbb";
            }

            FormatOptions.Instance.Time.DecimalPlaces = 3;
            // The window is stored here because the shortcut handler refocuses it after text
            // edits.
            this.mainWindow = mainWindow;

            onlineManager.Initialise();
            PropertyChanged.Raise(this, "RecentFiles");

            IsOffline = true;

            // The registration result is stored in a static on LicensedPlugin, and the UI is told
            // to refresh the registration state and the title.
            LicensedPlugin.MainSoftwareRegistered = RegistrationEntryPoint.RegisterTheSoftware("VBOX Test Suite");
            PropertyChanged.Raise(this, "Registered");
            PropertyChanged.Raise(this, "Title");

            if (LicensedPlugin.MainSoftwareRegistered == false)
            {
                // If the software is not registered, each available plugin recomputes its
                // availability against the result just stored.
                foreach (var dockable in AvailablePlugins)
                {
                    if (dockable.ViewModel != null)
                    {
                        dockable.ViewModel.RefreshAvailability();
                    }
                }
            }

            PersistenceObject layoutInformation = null;

            try
            {
                layoutInformation = Settings.Default.DefaultVBTSPluginsAndLayout;

                // Hard-coded paths are stripped from the saved plugin information before it is
                // used.
                layoutInformation?.RemoveHardCodedPathFromPluginsInformation();
            }
            catch (Exception ex)
            {
                // A failure reading the saved layout is logged. layoutInformation then stays null,
                // so the default plugins are used below.
                VBOXTestSuiteLogManager.LogManager.LogException(ex, false, "Error while reading user plugin layout. Applying default plugin layout.");
            }

            List<Dockable> pluginsByDefault = AvailablePlugins.Where((c) => c.ViewModel != null && c.ViewModel.IsDefaultPlugin).ToList();

            // The event starts signalled when a configuration file is being opened, and
            // unsignalled otherwise, so a data file load must wait for the signal.
            ManualResetEvent waitTillPluginLoad = new ManualResetEvent(isConfigFile);

            if (isDataFile)
            {
                // For a data file, the code listens for configuration-changed messages. Once one
                // arrives for this host while any active plugin reports it is loaded, the event is
                // set and the listener unregisters itself, so it fires only once.
                WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.ConfigurationChangedMessage>(waitTillPluginLoad, (recipient, message) =>
                {
                    if (message.HostID == hostId)
                    {
                        if (activePlugins.Any((c) => c.ViewModel?.IsPluginLoaded ?? false))
                        {
                            waitTillPluginLoad.Set();
                            WeakReferenceMessenger.Default.Unregister<Melmevo.VBOXTestSuite.PluginBase.Messages.ConfigurationChangedMessage>(waitTillPluginLoad);
                        }
                    }
                });
            }

            if (isConfigFile)
            {
                // A configuration file takes priority over the saved layout and the default
                // plugins.
                OpenSettings(new FileView(configFileNameToLoad));
            }
            else
            {
                // The saved layout is applied unless it is missing or its plugin list is empty.
                // With no saved layout, a clone of each default plugin is added, so the shared
                // available instances are never docked directly.
                if (layoutInformation != null && layoutInformation.PluginsInformation?.Count != 0)
                {
                    OpenSettings(layoutInformation);
                }
                else
                {
                    foreach (Dockable dockable in pluginsByDefault)
                    {
                        Dockable newDockable = (Dockable)dockable.Clone();
                        AddDockable(newDockable, false);
                    }
                }
            }

            if (isDataFile)
            {
                // The path is copied into a local before the background task starts, because the
                // field is cleared just below. The task still sees the path after the field is
                // emptied.
                string datafileToLoad = configFileNameToLoad;
                Task.Run(() =>
                {
                    //Wait till plugin loading
                    waitTillPluginLoad.WaitOne();
                    // The background task blocks until the plugins signal they have loaded. It
                    // then opens the data file on the UI dispatcher, because that call touches
                    // UI-bound state.
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        OpenDataFile(new FileView(datafileToLoad));
                    });
                });
            }

            // The startup file is consumed at this point, and observers are told that default-file
            // loading has finished.
            configFileNameToLoad = string.Empty;
            PropertyChanged.Raise(this, "LoadingDefaultFile");
            CheckForUpdates();
        }

        private void AddReleaseNotesTab(string releaseurl)
        {
            // Wraps the release notes view in a dockable and hooks its Closed event to the shared
            // close handler. The dockable is then inserted as the first tab and selected.
            Dockable dockableReleaseNotes = new Dockable(new Dialogs.ReleaseNotes(releaseurl), Resources.ReleaseNotes, false);
            dockableReleaseNotes.Closed += dockable_Closed;
            ActivePlugins.Insert(0, dockableReleaseNotes);
            SelectedPlugin = ActivePlugins[0];
        }

        /// <summary>
        /// Checks for updates to the application and to every available plugin. The check always
        /// runs; the AutoCheckUpdates setting only decides whether progress appears in the status
        /// bar.
        /// </summary>
        private async void CheckForUpdates()
        {
            // The current version is parsed from the Version string, so it must be in a form
            // System.Version accepts.
            Version currentVersion = new Version(Version);
            // Only plugins whose view model reports IsAvailable are included, each cast to the
            // updater interface.
            List<IUpdaterCompatiblePlugin> pluginsToCheckUpdates = availablePlugins.Where((c) => ((LicensedPlugin)c.ViewModel).IsAvailable).Select((d) => d.ViewModel).Cast<IUpdaterCompatiblePlugin>().ToList();
            if (Settings.Default.AutoCheckUpdates)
            {
                // A progress maximum of zero is set along with the checking message.
                StatusProgressMax = 0;
                StatusMessage = Resources.CheckingUpdates;
            }

            SoftwareUpdateChecker updateChecker = new SoftwareUpdateChecker(SoftwareIDForUpdater, currentVersion, Resources.Title, pluginsToCheckUpdates, false, SoftwareAppStorageFolderName);
            // The method awaits the check asynchronously. Because it was started from the UI
            // thread, execution resumes there, so ApplyUpdates runs on the UI thread.
            var options = await updateChecker.CheckUpdatesAsync2("");

            ApplyUpdates(options);
        }
    }
}
