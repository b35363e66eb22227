/*
 * Loads the vehicle CAN package asynchronously at construction, filters it, and publishes it as
 * Data. Filtering drops multiplexed signals when they are unsupported, keeps only required channel
 * types and, if a unit is required, only signals that offer it. Empty models and manufacturers are
 * then removed. Because the load is async void, the constructor returns before Data is set.
 * Setting SelectedManufacturer selects that maker's first model. Setting SelectedModel rebuilds
 * the inherited Signals collection from that model and refreshes ConnectionDetails and
 * ConnectionImages. A static helper rewrites wheel-speed signal types to the four WSPD_ names in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevo.CanPackage;
using Melmevo.CanPackage.Win;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Can database but containing the Vehicle manufacturers and models
    /// </summary>
    public class VehicleEcuDataBase : SelectedCanDataBase
    {
               
        private string connectionDetails;
        
        private PackageData data;
        private Manufacturer selectedManufacturer;
        private Model selectedModel;
        /// <summary>
        /// Starts as CanSource.User and changes only through the Source setter.
        /// </summary>
        private CanSource source = CanSource.User;
        

        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleEcuDataBase"/> class.
        /// </summary>
        public VehicleEcuDataBase(bool supportsMultiplexedCan, List<string> requiredChannels = null, ObdUnitTypes? requiredUnitType = null) : base(null, null)
        {
            // The load is fire-and-forget, so Data stays null until the package has been loaded
            // and filtered, and is then announced through a property change.
            GetVehicleDataBase(supportsMultiplexedCan, requiredChannels, requiredUnitType);
            // Links the command to its handlers: a non-blank string parameter enables it, and
            // executing it starts that string as a process.
            ShowLargeImage = new Melmevo.Core.Win.MelmevoCommand(ExecuteShowLargeImage, CanShowLargeImage);
        }

        /// <summary>
        /// Gets or sets the connection details.
        /// </summary>
        /// <value>
        /// The connection details.
        /// </value>
        public string ConnectionDetails
        {
            get => connectionDetails;
            private set
            {
                // The change is raised on every assignment, even when the value is unchanged.
                connectionDetails = value;
                RaisePropertyChanged(nameof(ConnectionDetails));
            }
        }

        /// <summary>
        /// Each tuple holds the image file name, the loaded image (null if the file is missing) and
        /// the matching URL (null if there is none). The property stays null until a model is first
        /// assigned.
        /// </summary>
        public ReadOnlyCollection<Tuple<string, ImageSource, string>> ConnectionImages { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public PackageData Data
        {
            get => data;
            private set
            {
                data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Gets or sets the selected manufacturer.
        /// </summary>
        /// <value>
        /// The selected manufacturer.
        /// </value>
        public Manufacturer SelectedManufacturer
        {
            get => selectedManufacturer;
            set
            {
                // Any assignment, even of the same manufacturer, resets the model to the first
                // one. That rebuilds Signals and the connection data, or clears them when there is
                // no manufacturer or it has no models.
                selectedManufacturer = value;
                RaisePropertyChanged(nameof(SelectedManufacturer));
                if (value == null)
                {
                    SelectedModel = null;
                }
                else
                {
                    SelectedModel = value.Models.Count > 0 ? value.Models[0] : null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected model.
        /// </summary>
        /// <value>
        /// The selected model.
        /// </value>
        public Model SelectedModel
        {
            get => selectedModel;
            set
            {
                // The field must be set first: CreateDataBase reads SelectedModel and
                // SetConnectionDetails reads selectedModel. Both run on every assignment,
                // including a repeat of the same model.
                selectedModel = value;
                RaisePropertyChanged(nameof(SelectedModel));
                CreateDataBase();
                SetConnectionDetails(value);
            }
        }

        /// <summary>
        /// Gets the show large image command.
        /// </summary>
        /// <value>
        /// The show large image command.
        /// </value>
        public ICommand ShowLargeImage { get; private set; }

        public CanSource Source
        {
            get => source;
            set
            {
                // A change is raised only when the value actually differs.
                if (value != source)
                {
                    source = value;
                    RaisePropertyChanged(nameof(Source));
                }
            }
        }

        /// <summary>
        /// Reads as "Manufacturer-&gt;Model" only when Source is VehicleDatabase and both
        /// selections exist; otherwise it is an empty string.
        /// </summary>
        public string VehicleSource => (Source == CanSource.VehicleDatabase && SelectedManufacturer != null && SelectedModel != null) ? $"{SelectedManufacturer.Name}->{SelectedModel.Name}" : "";

        /// <summary>
        /// Checks the data base for recognised wheel speed channel names.
        /// </summary>
        /// <param name="data">The data.</param>
        public static void CheckDataBaseForRecognisedWheelSpeedChannelNames(PackageData data)
        {
            // Known aliases for front-left wheel speed. Matching uses Enumerable.Contains with
            // default string equality, which is exact and case-sensitive, so case variants must be
            // listed separately.
            string[] flChannelNames = new string[]
            {
                "Front_Left_Wheel_Speed",
                "WSPD_FL",
                "FL_WS",
                "WhSpd_LF",
                "1_FL_WS",
                "WhAngVlcFL",
                "Wheel_FL",
                "FLWS",
                "FL_Wheel_Speed",
                "WhSpd_FL",
                "WSS_FLH",
                "WheelSpeedFL",
                "WS_FL",
                "FL_WSPD",
                "WhlSpdFL",
                "WSS_FL",
                "FL_Whspd",
                "FL_Wheelspeed",
                "nWheelFL",
                "FL_Speed",
                "WheelSpeedFrL",
                "WSP_FL",
                "FL_WSpd",
                "LF_Wheel_Speed",
                "Wheel_Speed_FL",
                "Left_Wheel_Speed_(Driven)",
                "WhlGrndVlctyLftDrvn",
                "WSS1_FL_KMH",
                "WSS1_FL_MPH",
                "Wspd_FL",
                "WhlRPM_FL",
                "WheelSpd_FL",
                "BMW_FLWSP",
                "Speed_FL",
                "MB_FLWSP",
                "FLWSPD",
                "FL_wspd",
                "GTR_WS_FL",
                "WhlFl_W_Meas",
                "DVL",
                "FrontLeftWheelSpeed",
                "Wheel_Speed_FL_kph",
                "WSPD_FLH",
                "WSS_LF",
                "vwheel_fl",
                "flSpeed",
                "psm_wheelspeed_FL",
                "ESP_wheelSpeedFrL_HS",
                "FORD_WSFL",
                "WHL_SPD_FRNT_L",
                "WHL_SPD_FL"
            };
            // Front-right aliases; this list holds both "Front_Right_Wheel_Speed" and
            // "Front_right_Wheel_Speed" because matching is case-sensitive.
            string[] frChannelNames = new string[]
            {
                "WheelSpeed_FR",
                "Front_Right_Wheel_Speed",
                "WSPD_FR",
                "FR_WS",
                "WhSpd_RF",
                "2_FR_WS",
                "WhAngVlcFR",
                "Wheel_FR",
                "FRWS",
                "FR_Wheel_Speed",
                "WhSpd_FR",
                "Front_right_Wheel_Speed",
                "WSS_FRH",
                "WheelSpeedFR",
                "WS_FR",
                "FR_WSPD",
                "WhlSpdFR",
                "WSS_FR",
                "FR_Whspd",
                "FR_Wheelspeed",
                "nWheelFR",
                "FR_Speed",
                "WheelSpeedFrR",
                "WSP_FR",
                "FR_WSpd",
                "RF_Wheel_Speed",
                "Wheel_Speed_FR",
                "Right_Wheel_Speed_(Driven)",
                "WhlGrndVlctyRtDrvn",
                "WSS2_FR_KMH",
                "WSS2_FR_MPH",
                "WhlSpd_FR",
                "Wspd_FR",
                "WhlRPM_FR",
                "WheelSpd_FR",
                "BMW_FRWSP",
                "Speed_FR",
                "MB_FRWSP",
                "FR_wspd",
                "GTR_WS_FR",
                "WhlFr_W_Meas",
                "DVR",
                "FrontRightWheelSpeed",
                "Wheel_Speed_FR_kph",
                "WSPD_FRH",
                "WSS_RF",
                "vwheel_fr",
                "frSpeed",
                "psm_wheelspeed_FR",
                "ESP_wheelSpeedFrR_HS",
                "FORD_WSFR",
                "WHL_SPD_FRNT_R",
                "WHL_SPD_FR"
            };
            // Rear-left aliases, matched exactly like the front lists.
            string[] rlChannelNames = new string[]
            {
                "Rear_Left_Wheel_Speed",
                "WSPD_RL",
                "RL_WS",
                "WhSpd2_LR",
                "3_RL_WS",
                "WhAngVlcRL",
                "Wheel_RL",
                "RLWS",
                "RL_Wheel_Speed",
                "WhSpd_RL",
                "WhSpd_LR",
                "WSS_RLH",
                "WheelSpeedRL",
                "WS_RL",
                "RL_WSPD",
                "WhlSpdRL",
                "WSS_RL",
                "WSS_RL_2",
                "RL_Whspd",
                "RL_Wheelspeed",
                "nWheelRL",
                "RL_Speed",
                "WheelSpeedReL",
                "WSP_RL",
                "RL_WSpd",
                "LR_Wheel_Speed",
                "Wheel_Speed_RL",
                "Left_Wheel_Speed_(Non-Driven)",
                "WhlGrndVlctyLftNnDrvn",
                "WSS3_RL_KMH",
                "WSS3_RL_MPH",
                "WhlSpd_RL",
                "Wspd_RL",
                "WhlRPM_RL",
                "WheelSpd_RL",
                "BMW_RLWSP",
                "Speed_RL",
                "MB_RLWSP",
                "RLWSPD",
                "RL_wspd",
                "GTR_WS_RL",
                "WhlRl_W_Meas",
                "DHL",
                "RearLeftWheelSpeed",
                "Wheel_Speed_RL_kph",
                "WSPD_RLH",
                "WSS_LR",
                "vwheel_rl",
                "rlSpeed",
                "psm_wheelspeed_RL",
                "ESP_wheelSpeedReL_HS",
                "FORD_WSRL",
                "WHL_SPD_REAR_L",
                "WHL_SPD_RL"
            };
            // Rear-right aliases, matched exactly like the other lists.
            string[] rrChannelNames = new string[]
            {
                "Rear_Right_Wheel_Speed",
                "WSPD_RR",
                "RR_WS",
                "WhSpd1_RR",
                "4_RR_WS",
                "WhAngVlcRR",
                "Wheel_RR",
                "RRWS",
                "RR_Wheel_Speed",
                "WhSpd_RR",
                "WSS_RRH",
                "WheelSpeedRR",
                "WS_RR",
                "RR_WSPD",
                "WhlSpdRR",
                "WSS_RR",
                "WSS_RR_2",
                "RR_Whspd",
                "RR_Wheelspeed",
                "nWheelRR",
                "RR_Speed",
                "WheelSpeedReR",
                "WSP_RR",
                "RR_WSpd",
                "Wheel_Speed_RR",
                "Right_Wheel_Speed_(Non-Driven)",
                "WhlGrndVlctyRtNnDrvn",
                "WSS4_RR_KMH",
                "WSS4_RR_MPH",
                "WhlSpd_RR",
                "Wspd_RR",
                "WhlRPM_RR",
                "WheelSpd_RR",
                "BMW_RRWSP",
                "Speed_RR",
                "MB_RRWSP",
                "RRWSPD",
                "RR_wspd",
                "GTR_WS_RR",
                "WhlRr_W_Meas",
                "DHR",
                "RearRightWheelSpeed",
                "Wheel_Speed_RR_kph",
                "WSPD_RRH",
                "vwheel_rr",
                "rrSpeed",
                "psm_wheelspeed_RR",
                "ESP_wheelSpeedReR_HS",
                "FORD_WSRR",
                "WHL_SPD_REAR_R",
                "WHL_SPD_RR"
            };

            // A null package is left alone; the alias arrays are built before this check but are
            // not used in that case.
            if(data == null)
            {
                return;
            }

            foreach (Manufacturer manufacturer in data.Manufacturers)
            {
                foreach (Model model in manufacturer.Models)
                {
                    foreach (Signal signal in model.Signals)
                    {
                        // This generic form is tested first and ignores case. "Wheel Speed " is 12
                        // characters, so "Wheel Speed FL" becomes "WSPD_FL" by keeping everything
                        // after the prefix.
                        if (signal.Type.StartsWith("Wheel Speed ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            signal.Type = "WSPD_" + signal.Type.Substring(12);
                        }
                        else if (flChannelNames.Contains(signal.Type))
                        {
                            signal.Type = "WSPD_FL";
                        }
                        else if (frChannelNames.Contains(signal.Type))
                        {
                            signal.Type = "WSPD_FR";
                        }
                        else if (rlChannelNames.Contains(signal.Type))
                        {
                            signal.Type = "WSPD_RL";
                        }
                        else if (rrChannelNames.Contains(signal.Type))
                        {
                            signal.Type = "WSPD_RR";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can [can show large image] the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private bool CanShowLargeImage(object param)
        {
            // Only a non-blank string enables the command, so Execute never receives null or blank
            // input through the command.
            return param is string path && !string.IsNullOrWhiteSpace(path);
        }

        /// <summary>
        /// Creates the data base.
        /// </summary>
        private void CreateDataBase()
        {
            // With no model, or a model without a signal list, the inherited Signals is set to
            // null rather than to an empty collection.
            if (SelectedModel == null || SelectedModel.Signals == null)
            {
                Signals = null;
                return;
            }

            // Each package signal is copied into a new CanFullSignal. Its Name is taken from the
            // signal's Type, so after normalisation it reads, for example, "WSPD_FL". Each copy is
            // marked as encrypted.
            List<CanFullSignal> signalList = new List<CanFullSignal>(SelectedModel.Signals.Count);
            foreach (Signal signal in SelectedModel.Signals)
            {
                signalList.Add(new CanFullSignal());
                signalList.Last().Copy(signal);
                signalList.Last().Name = signal.Type;
                signalList.Last().IsEncrypted = true;
                if (signal.AvailableUnits != null)
                {
                    // The units are copied into a new list, so later changes to this signal's
                    // scaled units do not alter the package's list.
                    signalList.Last().AvailableScaledUnits = new List<Tuple<ObdUnitTypes, double, double>>(signal.AvailableUnits);
                }
                
            }

            // Signals is replaced with a new collection instance rather than updated in place.
            Signals = new ObservableCollection<CanFullSignal>(signalList);

            signalList = null;
        }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public ImageSource GetImageSource(string filename)
        {
            // A missing file gives null, which is stored as the image in ConnectionImages.
            if (File.Exists(filename))
            {
                // The whole file is read into memory first, so the bitmap decodes from the memory
                // stream and the file itself is not kept open.
                MemoryStream ms = new MemoryStream(File.ReadAllBytes(filename));

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();

                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();

                return bitmapImage;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the vehicle data base.
        /// </summary>
        private async void GetVehicleDataBase(bool supportsMultiplexedCan, List<string> requiredChannels, ObdUnitTypes? requiredUnitType)
        {
            string initialLocation = string.Empty;
            int? numberOfSignalsPerPage = null;

            // Execution resumes here after the package has been loaded or updated, on the captured
            // context. A null result skips all filtering and sets Data to null.
            PackageData newData = await Melmevo.CanPackage.Win.CANPackage.CheckForUpdatesAndLoadAsync(initialLocation, numberOfSignalsPerPage);
            if (newData != null)
            {
                // Filtering runs only when multiplexed signals must be dropped or a non-empty list
                // of required channels was given; otherwise the package is published unchanged.
                if (!supportsMultiplexedCan || (requiredChannels != null && requiredChannels.Count > 0))
                {
                    // In all three nested loops the index advances only when the current item is
                    // kept. RemoveAt shifts the next item into the same index, so incrementing
                    // after a removal would skip it.
                    for (int i = 0; i < newData.Manufacturers.Count;)
                    {
                        for (int j = 0; j < newData.Manufacturers[i].Models.Count;)
                        {
                            for (int k = 0; k < newData.Manufacturers[i].Models[j].Signals.Count;)
                            {
                                // Multiplexed signals are removed first when they are not
                                // supported, before any channel or unit check.
                                if (!supportsMultiplexedCan && newData.Manufacturers[i].Models[j].Signals[k].MultiplexorType != MultiplexorType.None)
                                {
                                    newData.Manufacturers[i].Models[j].Signals.RemoveAt(k);
                                }
                                else
                                {
                                    if (requiredChannels != null && requiredChannels.Count > 0)
                                    {
                                        // The signal's Type must appear exactly, case-sensitively,
                                        // in the required list, or the signal is removed.
                                        if (!requiredChannels.Contains(newData.Manufacturers[i].Models[j].Signals[k].Type))
                                        {
                                            newData.Manufacturers[i].Models[j].Signals.RemoveAt(k);
                                        }
                                        else
                                        {
                                            // With a required unit, a signal survives only if one
                                            // of its available units matches. That unit then sets
                                            // the display units, scale and offset, and all other
                                            // units are removed.
                                            if (requiredUnitType != null)
                                            {
                                                bool foundAppropriateUnit = false;
                                                // If AvailableUnits is null, the lifted comparison
                                                // int < null is false, so the loop does not run and
                                                // the signal is removed as having no matching unit.
                                                for (int unitIndex = 0;
                                                    unitIndex < newData.Manufacturers[i].Models[j].Signals[k]
                                                        .AvailableUnits?.Count;
                                                    unitIndex++)
                                                {
                                                    if (newData.Manufacturers[i].Models[j].Signals[k]
                                                            .AvailableUnits[unitIndex].Item1 == requiredUnitType)
                                                    {
                                                        foundAppropriateUnit = true;
                                                        // Units, Scale and Offset come from the first
                                                        // matching entry: for units [(A,1,0),(B,0.5,0)] with
                                                        // B required, Scale becomes 0.5 and Offset 0.
                                                        newData.Manufacturers[i].Models[j].Signals[k].DataSignal.Units = ((ObdUnitTypes)requiredUnitType).LocalisedString();
                                                        newData.Manufacturers[i].Models[j].Signals[k].DataSignal.Scale = newData.Manufacturers[i].Models[j].Signals[k]
                                                            .AvailableUnits[unitIndex].Item2;
                                                        newData.Manufacturers[i].Models[j].Signals[k].DataSignal.Offset = newData.Manufacturers[i].Models[j].Signals[k]
                                                            .AvailableUnits[unitIndex].Item3;
                                                        // Keeps every entry whose unit type matches and
                                                        // deletes the rest, advancing only past kept
                                                        // entries, so [(A,1,0),(B,0.5,0)] becomes
                                                        // [(B,0.5,0)].
                                                        for (int deleteIndex = 0;
                                                            deleteIndex < newData.Manufacturers[i].Models[j].Signals[k]
                                                                .AvailableUnits.Count;)
                                                        {
                                                            if (newData.Manufacturers[i].Models[j]
                                                                    .Signals[k]
                                                                    .AvailableUnits[deleteIndex].Item1 ==
                                                                requiredUnitType)
                                                            {
                                                                deleteIndex++;
                                                                continue;
                                                            }
                                                            newData.Manufacturers[i].Models[j].Signals[k]
                                                                .AvailableUnits
                                                                .RemoveAt(deleteIndex);
                                                        }
                                                        // Stops the search after the first match; any later
                                                        // entries with the same unit survive the deletion
                                                        // loop but do not affect scale or offset.
                                                        break;
                                                    }
                                                }
                                                if (foundAppropriateUnit == false)
                                                {
                                                    newData.Manufacturers[i].Models[j].Signals.RemoveAt(k);
                                                }
                                                else
                                                {
                                                    k++;
                                                }
                                            }
                                            else
                                            {
                                                k++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        k++;
                                    }
                                }
                            }

                            // A model left with no signals is removed, and a manufacturer left
                            // with no models is removed below, so the UI never shows empty
                            // choices. This pruning happens only when filtering ran.
                            if (newData.Manufacturers[i].Models[j].Signals.Count == 0)
                            {
                                newData.Manufacturers[i].Models.RemoveAt(j);
                            }
                            else
                            {
                                j++;
                            }
                        }

                        if (newData.Manufacturers[i].Models.Count == 0)
                        {
                            newData.Manufacturers.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            // Assigning Data raises its change. The current manufacturer and model selections are
            // not reset here.
            Data = newData;
        }

        /// <summary>
        /// Sets the connection details.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetConnectionDetails(Model value)
        {
            if (value != null)
            {
                // Reads the field, which at this point is the same model as value, because the
                // SelectedModel setter stores it before calling this method.
                ConnectionDetails = selectedModel.ConnectionDetails;
            }
            else
            {
                ConnectionDetails = null;
            }

            // Starts as an empty list, so after the first model assignment ConnectionImages is an
            // empty collection rather than null when there are no images.
            List<Tuple<string, ImageSource, string>> imageSources = new List<Tuple<string, ImageSource, string>>();
            if (value?.Images?.Count > 0)
            {
                imageSources = new List<Tuple<string, ImageSource, string>> (value.Images.Count);
                for (int i = 0; i < value.Images.Count; i++)
                {
                    // URLs are paired with images by index. An image without a matching URL entry
                    // gets null.
                    string URL = value.ImageURLs != null && i < value.ImageURLs.Count ? value.ImageURLs[i] : null;
                    // Image files are looked up by name in the "Images" folder under the package
                    // location.
                    string filename = System.IO.Path.Combine(Melmevo.CanPackage.CANPackage.PackageLocation, "Images", value.Images[i]);
                    imageSources.Add(new Tuple<string, ImageSource, string>(value.Images[i], GetImageSource(filename), URL));
                }
            }
            ConnectionImages = new ReadOnlyCollection<Tuple<string, ImageSource, string>>(imageSources);
            // The change is raised by hand because the auto-property's private setter does not
            // notify.
            RaisePropertyChanged(nameof(ConnectionImages));

            imageSources = null;
        }

        /// <summary>
        /// Executes the show large image.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteShowLargeImage(object param)
        {
            // The parameter is the string that CanShowLargeImage has already checked is not blank;
            // it is handed to the operating system to open as a process target.
            System.Diagnostics.Process.Start(param as string);
        }
    }
}
