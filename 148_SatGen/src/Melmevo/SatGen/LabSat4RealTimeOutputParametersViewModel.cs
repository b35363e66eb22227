using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using QuaneniaSoftware.Windows.Extensions;

using Melmevo.Maths;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Real Time Output parameters for a LabSat 4.
    /// </summary>
    public class LabSat4RealTimeOutputParametersViewModel : BaseViewModel
    {
        private ObservableCollection<LabSat4RTOutputDevice> availableLabSat4RTs; // private as it responds to being cleared and filled
        private LabSat4RTOutputDevice manuallyEnteredLabSat4RT;
        private LabSat4RTOutputDevice selectedLabSat4RT;
        private LabSat4RTOutputDevice manuallyEnteredDevice;

        private string manuallyEnteredLabSat4RTIPAddress;
        private string errorMessage;
        private bool isRefreshing;
        private bool isSelecting;

        private readonly LabSat4RealTimeOutputParameters labSat4OutputParameters;

        public LabSat4RealTimeOutputParametersViewModel(LabSat4RealTimeOutputParameters outputParameters, bool refresh = false)
        {
            // This is a placeholder with an empty serial and IP. The same instance is added to
            // every rebuilt list and compared against to detect manual mode.
            manuallyEnteredLabSat4RT = new LabSat4RTOutputDevice(string.Empty, string.Empty, false);

            // Setup the models
            labSat4OutputParameters = outputParameters;

            // Setup the list of available LabSat 4RTs
            availableLabSat4RTs = new ObservableCollection<LabSat4RTOutputDevice>();

            // Setup the LabSat 4RTs
            selectedLabSat4RT = null;
            this.manuallyEnteredDevice = null;

            // Setup the UI
            this.manuallyEnteredLabSat4RTIPAddress = ViewModelLocator.Settings.LabSat4RTIPAddress;
            ErrorMessage = string.Empty;
            isRefreshing = false;
            isSelecting = false;

            // With refresh false the list is rebuilt only from the devices already held by
            // OutputParameters, and the hardware is not queried.
            Refresh(refresh);
        }

        #region Output Properties

        /// <summary>
        /// Gets the output parameters.
        /// </summary>
        public LabSat4RealTimeOutputParameters OutputParameters
        {
            get { return labSat4OutputParameters; }
        }

        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Gets the list of LabSat 4RTs that are plugged in to the computer.
        /// </summary>
        public ObservableCollection<LabSat4RTOutputDevice> AvailableLabSat4RTs
        {
            get => availableLabSat4RTs;

            // This is a singleton and will only be changed via refresh. Provides synchronisation for the auto-completing text box.
            private set
            {
                availableLabSat4RTs = value;
                OnPropertyChangedUI(nameof(AvailableLabSat4RTs));
            }
        }

        /// <summary>
        /// Gets or sets the selected (active) LabSat 4RT.
        /// </summary>
        public LabSat4RTOutputDevice SelectedLabSat4RT
        {
            get => selectedLabSat4RT;
            set
            {
                selectedLabSat4RT = value;
                OnPropertyChangedUI(nameof(SelectedLabSat4RT));

                // Refresh assigns this property several times while rebuilding the list. It then
                // runs one selection itself, so each assignment made during a refresh must not
                // start its own selection.
                if (IsRefreshing)
                {
                    return;
                }

                // This is fire-and-forget on the thread pool. If a selection is already running,
                // the guard in SelectButtonClickAsync drops this request instead of queuing it.
                _ = Task.Run(SelectButtonClickAsync);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user should manually the enter the IP address
        /// or select from the list of plugged in LabSat 4RT devices.
        /// </summary>
        public bool IsManualIPAddressMode
        {
            // This is read from and written straight through to the persisted settings, not to a
            // field.
            get => ViewModelLocator.Settings.LabSat4RTIPAddressManualEntry;
            set
            {
                ViewModelLocator.Settings.LabSat4RTIPAddressManualEntry = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChangedUI(nameof(IsManualIPAddressMode));
            }
        }

        /// <summary>
        /// Gets the manually LabSat 4RT.
        /// </summary>
        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Maintain with manually entered property")]
        public LabSat4RTOutputDevice ManuallyEnteredLabSat4RT
        {
            get => manuallyEnteredDevice;
            private set
            {
                manuallyEnteredDevice = value;
                OnPropertyChangedUI(nameof(ManuallyEnteredLabSat4RT));
            }
        }

        /// <summary>
        /// Gets or sets the manually entered LabSat 4RT IP address.
        /// </summary>
        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "False positive")]
        public string ManuallyEnteredLabSat4RTIPAddress
        {
            get => manuallyEnteredLabSat4RTIPAddress;
            set
            {
                manuallyEnteredLabSat4RTIPAddress = value;
                OnPropertyChangedUI(nameof(ManuallyEnteredLabSat4RTIPAddress));

                // The same rule applies as for SelectedLabSat4RT: edits made during a refresh wait
                // for the single selection that Refresh runs at its end.
                if (IsRefreshing)
                {
                    return;
                }

                _ = Task.Run(SelectButtonClickAsync);
            }
        }

        /// <summary>
        /// Always returns <c>true</c> for LabSat4 as they do not have the PPS mode.
        /// </summary>
        public bool ShowPPSDelay => true;

        /// <summary>
        /// Gets a value indicating whether the selected output device has an error.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Gets the selected output device error message.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChangedUI(nameof(ErrorMessage));
                OnPropertyChangedUI(nameof(HasError));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tool is currently refreshing.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChangedUI(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selection of a LabSat 4RT is currently in progress.
        /// </summary>
        public bool IsSelecting
        {
            get => isSelecting;
            set
            {
                isSelecting = value;
                OnPropertyChangedUI(nameof(IsSelecting));
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the list of LabSat 4RTs to detect changes in state.
        /// </summary>
        public void Refresh()
        {
            Refresh(false);
        }

        /// <summary>
        /// Refreshes the list of LabSat 4RTs to detect changes in state.
        /// </summary>
        /// <param name="full">
        /// If <c>true</c> then clears and decives in the output view model that are showing and adds the
        /// latest output devices, otherwise it only adds new devices that are showing.
        /// </param>
        public void Refresh(bool full)
        {
            // A call made while a refresh is running is ignored, even one asking for a full
            // hardware update.
            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;
            OnPropertyChangedUI(nameof(IsRefreshing));

            _ = Task.Run(async () =>
            {
                try
                {
                // Update the hardware
                if (full)
                {
                    // Only a full refresh asks the hardware for connected devices.
                    await labSat4OutputParameters.UpdateConnectedDevices();
                }

                await Core.ViewModelLocator.Get<IApplicationService>().BeginInvoke(() =>
                {
                    // Add all LabSat 4RTs.
                    // This is required as the IDevice update will clear the list and if it is still
                    // showing it must have at least one LabSat 4RT in the list otherwise the selected
                    // device will be set to null, and will cause the active view model to respond to
                    // the selected device being null.
                    AvailableLabSat4RTs.Clear();
                    AvailableLabSat4RTs.AddRange(OutputParameters.AvailableLabSat4RTs);
                    // The placeholder is always the last entry, so the list is never empty after a
                    // rebuild. A count of one therefore means no device was detected.
                    AvailableLabSat4RTs.Add(manuallyEnteredLabSat4RT);

                    // Fallback order: the device whose IP matches the saved address, then the
                    // manual placeholder if manual mode is on, then the first entry. Because the
                    // placeholder is always appended above, the last fallback is never null.
                    SelectedLabSat4RT = AvailableLabSat4RTs.FirstOrDefault(a => a.IPAddress == ViewModelLocator.Settings.LabSat4RTIPAddress);
                    if (SelectedLabSat4RT == null && IsManualIPAddressMode)
                    {
                        SelectedLabSat4RT = manuallyEnteredLabSat4RT;
                    }

                    if (SelectedLabSat4RT == null)
                    {
                        SelectedLabSat4RT = AvailableLabSat4RTs.FirstOrDefault();
                    }

                    // Update state
                    OnPropertyChangedUI(nameof(IsManualIPAddressMode));
                    OnPropertyChangedUI(nameof(ManuallyEnteredLabSat4RTIPAddress));
                }).ConfigureAwait(false);

                // Update the selected LabSat 4RT
                await SelectButtonClickAsync();

                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
                finally
                {
                    // Finished
                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Selects the selected LabSat 4RT.
        /// </summary>
        /// <returns>The <see cref="Task"></see>.</returns>
        private async Task SelectButtonClickAsync()
        {
            if (IsSelecting)
            {
                return;
            }

            // Update the UI for a selection currently in progress
            IsSelecting = true;
            try
            {
                // Check if the selected device is a manually entered device
                IsManualIPAddressMode = AvailableLabSat4RTs.Count <= 1 || SelectedLabSat4RT == manuallyEnteredLabSat4RT;
                // Manual mode is forced when only the placeholder is listed. Setting the mode also
                // writes and saves the settings on every selection.
                if (IsManualIPAddressMode)
                {
                    _ = Core.ViewModelLocator.Get<IApplicationService>().BeginInvoke(() =>
                    {
                        // This clears the previous result before the address is tried. The Invoke is
                        // not awaited, so it may run after the select call has started.
                        ManuallyEnteredLabSat4RT = null;
                        ErrorMessage = string.Empty;
                    });

                    var result = await OutputParameters.SelectLabSat4RT(ManuallyEnteredLabSat4RTIPAddress);
                    await Core.ViewModelLocator.Get<IApplicationService>().BeginInvoke(() =>
                    {
                        if (result)
                        {
                            if (OutputParameters.SelectedLabSat4RT != null)
                            {
                                // A copy of the device is taken, and only when selection succeeded and
                                // left a device selected.
                                ManuallyEnteredLabSat4RT = new LabSat4RTOutputDevice(
                                    OutputParameters.SelectedLabSat4RT.SerialNumber,
                                    OutputParameters.SelectedLabSat4RT.IPAddress,
                                    OutputParameters.SelectedLabSat4RT.IsReady);
                            }
                        }
                        else
                        {
                            // A null error becomes empty, which keeps HasError false.
                            ErrorMessage = OutputParameters.ErrorMessage ?? string.Empty;
                        }
                    });
                }
                else
                {
                    // Update the list device
                    // This will also update the error message if there is a problem
                    OutputParameters.SelectedLabSat4RT = SelectedLabSat4RT;
                }

                // If a device was selected, save the selected device IP address
                if (OutputParameters.SelectedLabSat4RT != null)
                {
                    // The address is persisted only when a device ended up selected. A failed
                    // selection leaves the previously saved address in place.
                    ViewModelLocator.Settings.LabSat4RTIPAddress = OutputParameters.SelectedLabSat4RT.IPAddress;
                    ViewModelLocator.Settings.Save();
                }
            }
            finally
            {
                // Update the UI for a selection currently in progress
                await Core.ViewModelLocator.Get<IApplicationService>().BeginInvoke(() => IsSelecting = false);
            }
        }
    }
}
