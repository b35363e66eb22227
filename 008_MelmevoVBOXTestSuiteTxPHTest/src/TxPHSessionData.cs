/*
 * Keeps one session's vehicle, payload, shift temperature and tyre choices, and exposes them for
 * binding together with filter option lists and tyre commands. Tyre choices exist in three forms:
 * the stored TyreIDCollection string, the parsed tyreIds list, and the lazily built TyreSelection
 * list. TyreSelection pairs each tyre in the TyreLibrary with a Selected flag taken from tyreIds.
 * Committing joins the ticked captions into the string, while loading or assigning the string
 * parses it back into tyreIds and drops TyreSelection so the next read rebuilds it. Filter
 * setters, opening the session dialog and each tyre command end by rebuilding
 * FilteredTyreSelection, and masses are kept in the default mass unit and converted on every get
 * and set.
 */
using Newtonsoft.Json;
using Melmevo.Core;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.TxPHTest.TyreInfo;
using System.Windows;
// using Melmevo.Core.Mvvm; (a namespace of another generation: nothing in it is used)
using Melmevo.VBOXTestSuite.TxPHTest.Properties;
// using Melmevo.VBOXTestSuite.TxPHTest.TyreTest; (a namespace of another generation: nothing in it is used)
// using Melmevo.ViewModel.TestConditions; (a namespace of another generation: nothing in it is used)
using Melmevo.DataSource;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.ComponentModel;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// Session data for the TxPH test; the overridden protected hooks below respond to the
    /// SessionDataBase lifecycle, and Validate reports whether the entered values allow a test run.
    /// </summary>
    public class TxPHSessionData : SessionDataBase
    {
        /// <summary>
        /// Library that the tyre lists are built from; a new instance replaces it on each
        /// SetDefaultValue call, and every tyre property and command reads it.
        /// </summary>
        TyreInfo.TyreLibrary tyreLib;
        /// <summary>
        /// Delimiter written after each ticked caption in TyreIDCollection; splitting with
        /// RemoveEmptyEntries drops the empty piece after the trailing delimiter.
        /// </summary>
        const string tyreSeperator = ";:@";
        private string tyreInfoChangedId;
        private string tyreIdCollection;
        /// <summary>
        /// Captions parsed from tyreIdCollection and the only source of the Selected flag when
        /// TyreSelection is rebuilt, so it reflects the last loaded or assigned collection rather
        /// than ticks made since then.
        /// </summary>
        private List<string> tyreIds;
        /// <summary>
        /// Built by the TyreSelection getter and set to null wherever the library or tyreIds
        /// change, so that the next read rebuilds it.
        /// </summary>
        private List<TyreSelection> tyreSelection;
        private TyreSelection selectedTyre;
        private string vehicleID;
        private string vehicleType;
        private string vehicleSpecification;
        private string fleet;
        /// <summary>
        /// Both masses are held in the default mass unit; the public properties convert to and from
        /// pounds or tonnes.
        /// </summary>
        private double? emptyVehicleWeight;
        private double? payload;
        private double? dayShiftAmbTemp;
        private double? nightShiftAmbTemp;
        /// <summary>
        /// Each default pair of axle distributions adds up to 100 (50 and 50 empty, 33.3 and 66.7
        /// loaded); Validate only checks that they are not null.
        /// </summary>
        private double? frontEmptyVehicleDistribution = 50;
        private double? rearEmptyVehicleDistribution = 50;
        private double? frontLoadedVehicleDistribution = 33.3;
        private double? rearLoadedVehicleDistribution = 66.7;
        /// <summary>
        /// Defaults of 2 front and 4 rear wheels; no range check is applied when these are set.
        /// </summary>
        private int frontNumberOfWheels = 2;
        private int rearNumberOfWheels = 4;
        /// <summary>
        /// Collection of available tyre brands
        /// </summary>
        private ReadOnlyCollection<string> availableBrands;
        /// <summary>
        /// Collection of available rim diameters
        /// </summary>
        private ReadOnlyCollection<uint?> availableRimDiameters;
        /// <summary>
        /// Collection of available TxPH values
        /// </summary>
        private ReadOnlyCollection<double?> availableTxPH;
        /// <summary>
        /// An empty brand or a null rim or TxPH value means that criterion is not applied in
        /// UpdateFilteredTyres.
        /// </summary>
        private string brandFilter;
        private uint? rimFilter;
        private double? txphFilter;
        /// <summary>
        /// Each command is created on the first read of its property and reused afterwards.
        /// </summary>
        private MelmevoCommand addTyreCommand;
        private MelmevoCommand copyTyreCommand;
        private MelmevoCommand editTyreCommand;

        public TxPHSessionData() : base()
        {
        }

        protected override void Initialise()
        {
            base.Initialise();
            // Runs after base.Initialise: it fills any unset shift temperatures and creates
            // tyreLib, which the TyreSelection getter needs before its first read.
            SetDefaultValue();
        }

        protected override void OnBeforeShowingSessionDialog()
        {
            base.OnBeforeShowingSessionDialog();
            //We have to reset tyre selection BEFORE doing the update filter
            tyreSelection = null;
            // UpdateFilteredTyres reads TyreSelection, which now rebuilds from the current library
            // and tyreIds; that rebuild calls UpdateFilters, so the filter option lists are
            // refreshed as well.
            UpdateFilteredTyres();
            OnPropertyChanged(nameof(this.TyreSelection), false);
        }

        protected override void SettingsChanged()
        {
            base.SettingsChanged();
            // Only shift temperatures that are still null take the new settings values, and
            // tyreLib is replaced with a fresh library.
            SetDefaultValue();
        }

        protected override void OnBeforeCommit()
        {
            base.OnBeforeCommit();
            // Writes the ticked captions into TyreIDCollection; its setter then re-parses them
            // into tyreIds and drops TyreSelection.
            BuildTyreIdCollection();            
        }

        private void BuildTyreIdCollection()
        {
            string tyreIDCollection = string.Empty;

            // Reading TyreSelection builds the list first if it was dropped.
            foreach (TyreSelection tyre in this.TyreSelection)
            {
                if (tyre.Selected)
                {
                    tyreIDCollection += tyre.Caption + tyreSeperator;
                }
            }
            this.TyreIDCollection = tyreIDCollection;
        }

        protected override void AfterLoadingData()
        {
            base.AfterLoadingData();

            // Rebuilds tyreIds from the field using the same split as the TyreIDCollection setter;
            // a null or empty string gives an empty list, so the TyreSelection getter never reads
            // a null tyreIds after loading.
            tyreIds = new List<string>();
            if (!string.IsNullOrEmpty(tyreIdCollection))
            {
                var allTyreIds = tyreIdCollection.Split(new string[] { tyreSeperator },StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in allTyreIds)
                {
                    tyreIds.Add(id);
                }
            }

            // Dropping the list makes the next read take its Selected flags from the loaded ids.
            tyreSelection = null;
            OnPropertyChanged(nameof(this.TyreSelection), false);
        }

        /// <summary>
        /// Fills the day and night shift temperatures from the TxPHTestSettings maximums only while
        /// they are null, so loaded or typed values are kept. Then it replaces tyreLib, passing
        /// TyreInfpChanged to the library's constructor.
        /// </summary>
        private void SetDefaultValue()
        {
            if (!this.dayShiftAmbTemp.HasValue)
            {
                this.DayShiftAmbTemp = (this.PluginVM.MySetting as TxPHTestSettings).DayShiftMaxTemp;
            }
            if (!this.nightShiftAmbTemp.HasValue)
            {
                this.NightShiftAmbTemp = (this.PluginVM.MySetting as TxPHTestSettings).NightShiftMaxTemp;
            }
            tyreLib = new TyreInfo.TyreLibrary(TyreInfpChanged);
            
        }
        /// <summary>
        /// Stores a new GUID string, so the value differs on every call and the TyreInfoChangedId
        /// setter always raises its change notification.
        /// </summary>
        private void TyreInfpChanged()
        {
            TyreInfoChangedId = Guid.NewGuid().ToString();
        }


        #region Session Properties
        [SessionData(isDataStoredInTestData: true)]
        public string TyreInfoChangedId
        {
            get
            {
                return this.tyreInfoChangedId;
            }
            set
            {
                if (tyreInfoChangedId != value)
                {
                    this.tyreInfoChangedId = value;
                    OnPropertyChanged(nameof(this.TyreInfoChangedId), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public string TyreIDCollection
        {
            get
            {
                return this.tyreIdCollection;
            }
            set
            {
                if (tyreIdCollection != value)
                {
                    this.tyreIdCollection = value;
                    OnPropertyChanged(nameof(this.TyreIDCollection), false);

                    tyreIds = new List<string>();
                    if (!string.IsNullOrEmpty(tyreIdCollection))
                    {
                        var allTyreIds = tyreIdCollection.Split(new string[] { tyreSeperator }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var id in allTyreIds)
                        {
                            tyreIds.Add(id);
                        }
                    }

                    tyreSelection = null;
                    OnPropertyChanged(nameof(this.TyreSelection), false);
                }
            }
        }

        /// <summary>
        /// Built on the first read after a reset: one entry per library tyre, using CustomLabel as
        /// Caption, ticked when tyreIds holds that label. UpdateFilters runs after the loop, so the
        /// UpdateFilteredTyres it calls finds this list already filled and does not start another
        /// build.
        /// </summary>
        public List<TyreSelection> TyreSelection
        {
            get
            {
                if (this.tyreSelection == null)
                {

                    this.tyreSelection = new List<TyreSelection>();

                    foreach (var tyre in tyreLib.AvailableTyres)
                    {
                        TyreSelection ts = new TyreSelection(this)
                        {
                            Caption = tyre.CustomLabel,
                            Brand = tyre.Brand,
                            TkPH = tyre.TkPH,
                            RimDiameter = tyre.RimDiameter,
                            Selected = tyreIds.Contains(tyre.CustomLabel)
                        };
                        this.tyreSelection.Add(ts);
                        ts.PropertyChanged += Ts_PropertyChanged;
                    }

                    UpdateFilters();
                }
                return tyreSelection;
            }
        }

        /// <summary>
        /// Subset and order of TyreSelection shown under the current filters. Only
        /// UpdateFilteredTyres replaces it, and it stays null until that method first finds a
        /// non-empty TyreSelection.
        /// </summary>
        public List<TyreSelection> FilteredTyreSelection { get; private set; }

        /// <summary>
        /// Row highlighted in the tyre list; copy and edit act on it by matching its Caption to a
        /// library tyre. The setter notifies on every assignment, even when the value is the same.
        /// </summary>
        public TyreSelection SelectedTyre 
        { 
            get
            {
                return this.selectedTyre; 
            }
            set
            {
                this.selectedTyre = value;
                OnPropertyChanged(nameof(this.SelectedTyre), false);
            }
        }

        private void Ts_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The four vehicle identity values are marked isDataStoredInTestData false, unlike the
        /// other session properties in this region.
        /// </summary>
        [SessionData(isDataStoredInTestData: false)]
        public string VehicleID
        {
            get
            {
                return this.vehicleID;
            }
            set
            {
                if (this.vehicleID != value)
                {
                    this.vehicleID = value;
                    OnPropertyChanged(nameof(this.VehicleID), false);
                    
                }
            }
        }

        [SessionData(isDataStoredInTestData: false)]
        public string VehicleType
        {
            get
            {
                return this.vehicleType;
            }
            set
            {
                if (this.vehicleType != value)
                {
                    this.vehicleType = value;
                    OnPropertyChanged(nameof(this.VehicleType), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: false)]
        public string VehicleSpecification
        {
            get
            {
                return this.vehicleSpecification;
            }
            set
            {
                if (this.vehicleSpecification != value)
                {
                    this.vehicleSpecification = value;
                    OnPropertyChanged(nameof(this.VehicleSpecification), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: false)]
        public string Fleet
        {
            get
            {
                return this.fleet;
            }
            set
            {
                if (this.fleet != value)
                {
                    this.fleet = value;
                    OnPropertyChanged(nameof(this.Fleet), false);
                }
            }
        }
        /// <summary>
        /// Label for the mass inputs, chosen by the same HasImperialUnit flag that
        /// EmptyVehicleWeight and Payload use for conversion.
        /// </summary>
        public string WeightUnit
        {
            get
            {
                if (TxPHTestViewModel.HasImperialUnit)
                {
                    return MassUnit.Pounds.LocalisedString();
                }
                return MassUnit.Tonne.LocalisedString();
            }
        }
        /// <summary>
        /// Always in tonnes whatever the imperial setting, rounded to one decimal place; null while
        /// no weight has been entered.
        /// </summary>
        public double? EmptyVehicleWeightTonnage
        {
            get
            {
                if (emptyVehicleWeight.HasValue)
                {
                    return Math.Round(MassConstants.ConvertFromDefaultMassUnit(emptyVehicleWeight.Value, MassUnit.Tonne), 1);
                }
                return null;
            }
        }
        public double? PayloadTonnage
        {
            get
            {
                if (payload.HasValue)
                {
                    return Math.Round(MassConstants.ConvertFromDefaultMassUnit(payload.Value, MassUnit.Tonne), 1);
                }
                return null;
            }
        }
        /// <summary>
        /// The getter shows the stored value in pounds or tonnes according to HasImperialUnit,
        /// rounded to one decimal with Math.Round's default to-even midpoint rule, so 12.25 becomes
        /// 12.2. The setter converts the typed value from that unit back to the default unit before
        /// comparing, so the change check and the stored value use default units at full precision.
        /// </summary>
        [SessionData(isDataStoredInTestData: true)]
        public double? EmptyVehicleWeight
        {
            get
            {
                if (emptyVehicleWeight.HasValue)
                {
                    if (TxPHTestViewModel.HasImperialUnit)
                    {
                        return Math.Round(MassConstants.ConvertFromDefaultMassUnit(emptyVehicleWeight.Value, MassUnit.Pounds), 1);
                    }
                    return Math.Round(MassConstants.ConvertFromDefaultMassUnit(emptyVehicleWeight.Value, MassUnit.Tonne), 1);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (TxPHTestViewModel.HasImperialUnit)
                    {
                        value = MassConstants.ConvertToDefaultMassUnit(value.Value, MassUnit.Pounds);
                    }
                    else
                    {
                        value = MassConstants.ConvertToDefaultMassUnit(value.Value, MassUnit.Tonne);
                    }
                }
                // A null value stays null and clears the weight, which makes Validate clear the
                // test-run flag.
                if (emptyVehicleWeight != value)
                {
                    this.emptyVehicleWeight = value;
                    OnPropertyChanged(nameof(this.EmptyVehicleWeight), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public double? FrontEmptyVehicleDistribution
        {
            get
            {
                return this.frontEmptyVehicleDistribution;
            }
            set
            {
                if (frontEmptyVehicleDistribution != value)
                {
                    this.frontEmptyVehicleDistribution = value;
                    OnPropertyChanged(nameof(this.FrontEmptyVehicleDistribution), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public double? RearEmptyVehicleDistribution
        {
            get
            {
                return this.rearEmptyVehicleDistribution;
            }
            set
            {
                if (rearEmptyVehicleDistribution != value)
                {
                    this.rearEmptyVehicleDistribution = value;
                    OnPropertyChanged(nameof(this.RearEmptyVehicleDistribution), false);
                }
            }
        }

        /// <summary>
        /// Uses the same conversion, rounding and null handling as EmptyVehicleWeight.
        /// </summary>
        [SessionData(isDataStoredInTestData: true)]
        public double? Payload
        {
            get
            {
                if (payload.HasValue)
                {
                    if (TxPHTestViewModel.HasImperialUnit)
                    {
                        return Math.Round(MassConstants.ConvertFromDefaultMassUnit(payload.Value, MassUnit.Pounds), 1);
                    }
                    return Math.Round(MassConstants.ConvertFromDefaultMassUnit(payload.Value, MassUnit.Tonne), 1);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (TxPHTestViewModel.HasImperialUnit)
                    {
                        value = MassConstants.ConvertToDefaultMassUnit(value.Value, MassUnit.Pounds);
                    }
                    else
                    {
                        value = MassConstants.ConvertToDefaultMassUnit(value.Value, MassUnit.Tonne);
                    }
                }
                if (payload != value)
                {
                    this.payload = value;
                    OnPropertyChanged(nameof(this.Payload), false);
                }
            }
        }

        /// <summary>
        /// Starts from the settings' day-shift maximum through SetDefaultValue when unset;
        /// assigning null lets the next SetDefaultValue call fill it again.
        /// </summary>
        [SessionData(isDataStoredInTestData: true)]
        public double? DayShiftAmbTemp
        {
            get
            {
                return this.dayShiftAmbTemp;
            }
            set
            {
                if (dayShiftAmbTemp != value)
                {
                    this.dayShiftAmbTemp = value;
                    OnPropertyChanged(nameof(this.DayShiftAmbTemp), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public double? NightShiftAmbTemp
        {
            get
            {
                return this.nightShiftAmbTemp;
            }
            set
            {
                if (nightShiftAmbTemp != value)
                {
                    this.nightShiftAmbTemp = value;
                    OnPropertyChanged(nameof(this.NightShiftAmbTemp), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public double? FrontLoadedVehicleDistribution
        {
            get
            {
                return this.frontLoadedVehicleDistribution;
            }
            set
            {
                if (frontLoadedVehicleDistribution != value)
                {
                    this.frontLoadedVehicleDistribution = value;
                    OnPropertyChanged(nameof(this.FrontLoadedVehicleDistribution), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public double? RearLoadedVehicleDistribution
        {
            get
            {
                return this.rearLoadedVehicleDistribution;
            }
            set
            {
                if (rearLoadedVehicleDistribution != value)
                {
                    this.rearLoadedVehicleDistribution = value;
                    OnPropertyChanged(nameof(this.RearLoadedVehicleDistribution), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public int FrontNumberOfWheels
        {
            get
            {
                return this.frontNumberOfWheels;
            }
            set
            {
                if (frontNumberOfWheels != value)
                {
                    this.frontNumberOfWheels = value;
                    OnPropertyChanged(nameof(this.FrontNumberOfWheels), false);
                }
            }
        }

        [SessionData(isDataStoredInTestData: true)]
        public int RearNumberOfWheels
        {
            get
            {
                return this.rearNumberOfWheels;
            }
            set
            {
                if (rearNumberOfWheels != value)
                {
                    this.rearNumberOfWheels = value;
                    OnPropertyChanged(nameof(this.RearNumberOfWheels), false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Replaced by UpdateFilters whenever TyreSelection is built; the first entry is an empty
        /// string, which stands for no brand filter.
        /// </summary>
        public ReadOnlyCollection<string> AvailableBrands
        {
            get
            {
                return availableBrands;
            }
            set
            {
                availableBrands = value;
                OnPropertyChanged(nameof(this.AvailableBrands), false);
            }
        }

        public ReadOnlyCollection<uint?> AvailableRimDiameters
        {
            get
            {
                return availableRimDiameters;
            }
            set
            {
                availableRimDiameters = value;
                OnPropertyChanged(nameof(this.AvailableRimDiameters), false);
            }
        }

        public ReadOnlyCollection<double?> AvailableTxPH
        {
            get
            {
                return availableTxPH;
            }
            set
            {
                availableTxPH = value;
                OnPropertyChanged(nameof(this.AvailableTxPH), false);
            }
        }

        /// <summary>
        /// Every assignment, even of the same value, notifies and rebuilds FilteredTyreSelection.
        /// Matching against tyre brands is exact and case-sensitive.
        /// </summary>
        public string BrandFilter
        {
            get
            {
                return brandFilter;
            }

            set
            {
                this.brandFilter = value;
                OnPropertyChanged(nameof(this.BrandFilter), false);
                UpdateFilteredTyres();
            }
        }

        /// <summary>
        /// Every assignment rebuilds FilteredTyreSelection; null shows all rim diameters.
        /// </summary>
        public uint? RimFilter
        {
            get
            {
                return rimFilter;
            }
            set
            {
                this.rimFilter = value;
                OnPropertyChanged(nameof(this.RimFilter), false);
                UpdateFilteredTyres();
            }
        }

        /// <summary>
        /// Every assignment rebuilds FilteredTyreSelection; null shows all TxPH values.
        /// </summary>
        public double? TxphFilter
        {
            get
            {
                return txphFilter;
            }
            set
            {
                this.txphFilter = value;
                OnPropertyChanged(nameof(this.TxphFilter), false);
                UpdateFilteredTyres();
            }
        }


        /// <summary>
        /// Builds the three option lists from the library's tyres and does nothing while tyreLib is
        /// null. Each list starts with an empty or null entry meaning no filter, and because the
        /// lazy Where checks Contains against the list as it grows, each value is added only once.
        /// Rim and TxPH lists are sorted, with nulls ordered before any value so the no-filter
        /// entry stays first; brands keep the order in which they are first seen.
        /// </summary>
        private void UpdateFilters()
        {
            if (tyreLib != null)
            {
                List<string> brandFilters = new List<string>();
                brandFilters.Add(string.Empty);
                foreach (var tyre in tyreLib.AvailableTyres.Where(t => !brandFilters.Contains(t.Brand)))
                {
                    brandFilters.Add(tyre.Brand);
                }
                this.AvailableBrands = new ReadOnlyCollection<string>(brandFilters);
                brandFilters = null;

                List<uint?> rimFilters = new List<uint?>();
                rimFilters.Add(null);

                foreach (var tyre in tyreLib.AvailableTyres.Where(t => !rimFilters.Contains(t.RimDiameter)))
                {
                    rimFilters.Add(tyre.RimDiameter);
                }
                rimFilters.Sort();
                this.AvailableRimDiameters = new ReadOnlyCollection<uint?>(rimFilters);
                rimFilters = null;

                List<double?> txphFilters = new List<double?>();
                txphFilters.Add(null);

                foreach (var tyre in tyreLib.AvailableTyres.Where(t => !txphFilters.Contains(t.TxPH)))
                {
                    txphFilters.Add(tyre.TxPH);
                }
                txphFilters.Sort();
                this.AvailableTxPH = new ReadOnlyCollection<double?>(txphFilters);
                txphFilters = null;

                // Refreshes the filtered list so that it agrees with the new options.
                UpdateFilteredTyres();
            }

        }

        /// <summary>
        /// Rebuilds FilteredTyreSelection from the library using the current filters. It is skipped
        /// when tyreLib is null or TyreSelection is empty, which leaves the previous filtered list
        /// in place.
        /// </summary>
        private void UpdateFilteredTyres()
        {
            if (tyreLib != null && this.TyreSelection != null && this.TyreSelection.Count > 0)
            {
                List<TyreSelection> newList = new List<TyreSelection>();
                // A tyre passes when each filter is unset or matches; TxPH goes through
                // Maths.Compare with a tolerance of 1e-11 instead of ==. Dated tyres sort by
                // seconds since midnight, ignoring the date, so 08:30 gives 30600. Undated tyres
                // use the negated rim diameter and come first, larger rims first: rims 57 and 49
                // give -57 and -49. A null rim gives a null key, which sorts first. Ties sort by
                // CustomLabel.
                foreach (var tyre in tyreLib.AvailableTyres
                    .Where(t => (string.IsNullOrEmpty(this.BrandFilter) || string.Equals(this.BrandFilter, t.Brand)) &&
                    (!this.RimFilter.HasValue || this.RimFilter.Value == t.RimDiameter) &&
                    (!this.TxphFilter.HasValue || Maths.Compare((double)(this.TxphFilter), (double)t.TxPH, 1e-11) == ValueIs.Equal))
                    .OrderBy(f => f.CreatedDateTime.HasValue ? (f.CreatedDateTime.Value - f.CreatedDateTime.Value.Date).TotalSeconds : -f.RimDiameter).ThenBy(g => g.CustomLabel))
                {
                    // Every library tyre received an entry when TyreSelection was built from this
                    // library. Library tyres sharing a label map to the same entry, and the
                    // Contains check adds that entry only once.
                    var item = this.TyreSelection.First(c => string.Equals(c.Caption, tyre.CustomLabel));
                    if (!newList.Contains(item))
                    {
                        newList.Add(item);
                    }
                }
                this.FilteredTyreSelection = new List<TyreSelection>(newList);
                OnPropertyChanged(nameof(this.FilteredTyreSelection), false);
                newList = null;
            }
        }

        /// <summary>
        /// Maps each ticked entry back to the first library tyre with the same label and skips
        /// labels that are no longer in the library; a new list is returned on each read.
        /// </summary>
        public List<Tyre> TyresAvailable
        {
            get
            {
                List<Tyre> tyres = new List<Tyre>();
                foreach (var ts in TyreSelection)
                {
                    if (ts.Selected)
                    {
                        var tyre = this.tyreLib.AvailableTyres.FirstOrDefault(c => c.CustomLabel == ts.Caption);
                        if (tyre != null)
                        {
                            tyres.Add(tyre);
                        }
                    }

                }
                return tyres;
            }
        }

        /// <summary>
        /// A new list on each read; the leading empty string allows no vehicle type to be chosen.
        /// </summary>
        public List<string> VehicleTypesAvailable
        {
            get
            {
                return new List<string>() { string.Empty, Resources.HaulTruck };
            }
        }

        public string TxPhCaption
        {
            get
            {
                //Pass in a generic 'TXPH' so it won't need to be converted. The units will change it if required.
                return string.Format(Resources.TxPH, TxPHTestViewModel.TxPhLetter);
            }
        }

        /// <summary>
        /// Saving and reporting are always allowed. If either mass or any of the four axle
        /// distributions is null, only the test-run flag is cleared and null is returned; otherwise
        /// an empty string is returned. Temperatures, wheel counts and tyres are not checked.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            allowToSave = true;
            isValidForTestToRun = true;
            isValidForReportToRun = true;
            if (this.emptyVehicleWeight == null ||
                this.payload == null ||
                this.frontEmptyVehicleDistribution == null ||
                this.rearEmptyVehicleDistribution == null ||
                this.frontLoadedVehicleDistribution == null ||
                this.rearLoadedVehicleDistribution == null)
            {
                isValidForTestToRun = false;
                return null;
            }           
            return string.Empty;
        }

        protected override bool ChangeInTimeZoneRequiresReload
        {
            get
            {
                return true;
            }
        }

        protected override int? NumberOfTabs
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Whether the command can run follows the library's NewTyre command.
        /// </summary>
        public MelmevoCommand AddTyreCommand
        {

            get
            {
                if (this.addTyreCommand == null)
                {
                    this.addTyreCommand = new Melmevo.Core.Win.MelmevoCommand(OnAddTyre, CanAddTyre);
                }

                return this.addTyreCommand;
            }
        }

        public MelmevoCommand CopyTyreCommand
        {

            get
            {
                if (this.copyTyreCommand == null)
                {
                    this.copyTyreCommand = new Melmevo.Core.Win.MelmevoCommand(OnCopyTyre, CanCopyTyre);
                }

                return this.copyTyreCommand;
            }
        }

        public MelmevoCommand EditTyreCommand
        {

            get
            {
                if (this.editTyreCommand == null)
                {
                    this.editTyreCommand = new Melmevo.Core.Win.MelmevoCommand(OnEditTyre, CanEditTyre);
                }

                return this.editTyreCommand;
            }
        }

        /// <summary>
        /// After the library adds a tyre, the list is dropped and announced so the rebuild includes
        /// the new tyre, and the filtered list follows. Rebuilt entries take Selected from tyreIds,
        /// which holds the last loaded or assigned collection.
        /// </summary>
        private void OnAddTyre(object parameter)
        {
            tyreLib.NewTyre.Execute(null);
            tyreSelection = null;
            OnPropertyChanged(nameof(this.TyreSelection), false);
            UpdateFilteredTyres();
        }

        private bool CanAddTyre(object parameter)
        {
            return tyreLib.NewTyre.CanExecute(null);
        }

        /// <summary>
        /// Points the library's SelectedTyre at the tyre whose label matches the highlighted row,
        /// then copies it. When run through CopyTyreCommand, CanCopyTyre keeps selectedTyre
        /// non-null.
        /// </summary>
        private void OnCopyTyre(object parameter)
        {
            tyreLib.SelectedTyre = tyreLib.AvailableTyres.FirstOrDefault(c => c.CustomLabel == selectedTyre.Caption);
            tyreLib.ExecuteCopyTyre(null);
            tyreSelection = null;
            OnPropertyChanged(nameof(this.TyreSelection), false);
            UpdateFilteredTyres();
        }

        private bool CanCopyTyre(object parameter)
        {
            return selectedTyre != null;
        }

        private bool CanEditTyre(object parameter)
        {
            return selectedTyre != null;
        }

        internal void OnEditTyre(object parameter)
        {
            tyreLib.SelectedTyre = tyreLib.AvailableTyres.FirstOrDefault(c => c.CustomLabel == selectedTyre.Caption);
            // Passes the row's ticked state to the library's edit, then rebuilds both lists in the
            // same way as add and copy.
            tyreLib.ExecuteEditTyre(selectedTyre.Selected);
            tyreSelection = null;
            OnPropertyChanged(nameof(this.TyreSelection), false);
            UpdateFilteredTyres();
        }

        /// <summary>
        /// The parameter must be a TyreSelection. The confirmation defaults to No, and any answer
        /// other than Yes returns without changing anything.
        /// </summary>
        internal void OnRemoveTyre(object parameter)
        {
            MessageBoxResult result = MessageBox.Show(string.Format(Properties.Resources.TyreRemovalConfirmation, ((TyreSelection)parameter).Caption), Properties.Resources.TyreRemovalConfirmationDialogCaption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
            if(result != MessageBoxResult.Yes)
            {
                return;
            }

            tyreLib.SelectedTyre = tyreLib.AvailableTyres.FirstOrDefault(c => c.CustomLabel == ((TyreSelection)parameter).Caption);
            // After removal both lists are rebuilt from the library, so the removed tyre's row
            // disappears; its label can stay in tyreIds until TyreIDCollection is next built.
            tyreLib.ExecuteRemoveTyre(null);
            tyreSelection = null;
            OnPropertyChanged(nameof(this.TyreSelection), false);
            UpdateFilteredTyres();
        }

    }
}
