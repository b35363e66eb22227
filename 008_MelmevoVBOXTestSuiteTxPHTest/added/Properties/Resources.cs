namespace Melmevo.VBOXTestSuite.TxPHTest.Properties
{
    /// <summary>
    /// The plug-in's strings (Resources.resx beside this file), looked up by name in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string AverageCycleSpeed => ResourceManager.GetString("AverageCycleSpeed", Culture);

        internal static string AverageEmptySpeed => ResourceManager.GetString("AverageEmptySpeed", Culture);

        internal static string AverageLoadedSpeed => ResourceManager.GetString("AverageLoadedSpeed", Culture);

        internal static string AverageOverValidation => ResourceManager.GetString("AverageOverValidation", Culture);

        internal static string AverageOverValidationDivisible => ResourceManager.GetString("AverageOverValidationDivisible", Culture);

        internal static string AvgCycleTxPh => ResourceManager.GetString("AvgCycleTxPh", Culture);

        internal static string AvgCycleTxPhMichelin => ResourceManager.GetString("AvgCycleTxPhMichelin", Culture);

        internal static string Brand => ResourceManager.GetString("Brand", Culture);

        internal static string Caption_All => ResourceManager.GetString("Caption_All", Culture);

        internal static string Caption_Ambient => ResourceManager.GetString("Caption_Ambient", Culture);

        internal static string Caption_AverageCycleSpeed => ResourceManager.GetString("Caption_AverageCycleSpeed", Culture);

        internal static string Caption_AverageCycleTime => ResourceManager.GetString("Caption_AverageCycleTime", Culture);

        internal static string Caption_AverageOver => ResourceManager.GetString("Caption_AverageOver", Culture);

        internal static string Caption_AverageRoundTripDistance => ResourceManager.GetString("Caption_AverageRoundTripDistance", Culture);

        internal static string Caption_AvgSpeed => ResourceManager.GetString("Caption_AvgSpeed", Culture);

        internal static string Caption_By => ResourceManager.GetString("Caption_By", Culture);

        internal static string Caption_Circuit => ResourceManager.GetString("Caption_Circuit", Culture);

        internal static string Caption_Cycle => ResourceManager.GetString("Caption_Cycle", Culture);

        internal static string Caption_DayShift => ResourceManager.GetString("Caption_DayShift", Culture);

        internal static string Caption_EmptyVehicleWeight => ResourceManager.GetString("Caption_EmptyVehicleWeight", Culture);

        internal static string Caption_EmptyWeightDistribution => ResourceManager.GetString("Caption_EmptyWeightDistribution", Culture);

        internal static string Caption_Fleet => ResourceManager.GetString("Caption_Fleet", Culture);

        internal static string Caption_Frequency => ResourceManager.GetString("Caption_Frequency", Culture);

        internal static string Caption_LoadedWeightDistribution => ResourceManager.GetString("Caption_LoadedWeightDistribution", Culture);

        internal static string Caption_LocalDateAndTime => ResourceManager.GetString("Caption_LocalDateAndTime", Culture);

        internal static string Caption_MaximumAverageCycleSpeed => ResourceManager.GetString("Caption_MaximumAverageCycleSpeed", Culture);

        internal static string Caption_NightShift => ResourceManager.GetString("Caption_NightShift", Culture);

        internal static string Caption_NumberOfCycles => ResourceManager.GetString("Caption_NumberOfCycles", Culture);

        internal static string Caption_NumberOfWheels => ResourceManager.GetString("Caption_NumberOfWheels", Culture);

        internal static string Caption_Occurrences => ResourceManager.GetString("Caption_Occurrences", Culture);

        internal static string Caption_Payload => ResourceManager.GetString("Caption_Payload", Culture);

        internal static string Caption_ReturnDist => ResourceManager.GetString("Caption_ReturnDist", Culture);

        internal static string Caption_ShiftStartTimes => ResourceManager.GetString("Caption_ShiftStartTimes", Culture);

        internal static string Caption_ShiftTemperatures => ResourceManager.GetString("Caption_ShiftTemperatures", Culture);

        internal static string Caption_Start => ResourceManager.GetString("Caption_Start", Culture);

        internal static string Caption_SummaryByCircuit => ResourceManager.GetString("Caption_SummaryByCircuit", Culture);

        internal static string Caption_SummaryOfInputs => ResourceManager.GetString("Caption_SummaryOfInputs", Culture);

        internal static string Caption_TableOfCycles => ResourceManager.GetString("Caption_TableOfCycles", Culture);

        internal static string Caption_TotalTimeOnCircuit => ResourceManager.GetString("Caption_TotalTimeOnCircuit", Culture);

        internal static string Caption_VehicleId => ResourceManager.GetString("Caption_VehicleId", Culture);

        internal static string Caption_VehicleSpecification => ResourceManager.GetString("Caption_VehicleSpecification", Culture);

        internal static string Caption_VehicleType => ResourceManager.GetString("Caption_VehicleType", Culture);

        internal static string Caption_WeightLoad => ResourceManager.GetString("Caption_WeightLoad", Culture);

        internal static string Circuit_ColumnCaption => ResourceManager.GetString("Circuit_ColumnCaption", Culture);

        internal static string Description => ResourceManager.GetString("Description", Culture);

        internal static string Distance_ColumnCaption => ResourceManager.GetString("Distance_ColumnCaption", Culture);

        internal static string DistanceTravelledEmpty => ResourceManager.GetString("DistanceTravelledEmpty", Culture);

        internal static string DistanceTravelledLoaded => ResourceManager.GetString("DistanceTravelledLoaded", Culture);

        internal static string DumpAreaRegionCategory => ResourceManager.GetString("DumpAreaRegionCategory", Culture);

        internal static string DumpTime => ResourceManager.GetString("DumpTime", Culture);

        internal static string EndTime => ResourceManager.GetString("EndTime", Culture);

        internal static string HaulTruck => ResourceManager.GetString("HaulTruck", Culture);

        internal static string Header => ResourceManager.GetString("Header", Culture);

        internal static string LoadAreaRegionCategory => ResourceManager.GetString("LoadAreaRegionCategory", Culture);

        internal static string MaxCycleTxtPh => ResourceManager.GetString("MaxCycleTxtPh", Culture);

        internal static string MovingAverageFrontAxleTxPHChannelName => ResourceManager.GetString("MovingAverageFrontAxleTxPHChannelName", Culture);

        internal static string MovingAverageRearAxleTxPHChannelName => ResourceManager.GetString("MovingAverageRearAxleTxPHChannelName", Culture);

        internal static string ReportFooter => ResourceManager.GetString("ReportFooter", Culture);

        internal static string ReportTitle => ResourceManager.GetString("ReportTitle", Culture);

        internal static string RimSize => ResourceManager.GetString("RimSize", Culture);

        internal static string StartTime => ResourceManager.GetString("StartTime", Culture);

        internal static string Temperature_ColumnCaption => ResourceManager.GetString("Temperature_ColumnCaption", Culture);

        internal static string TimeEmpty => ResourceManager.GetString("TimeEmpty", Culture);

        internal static string TimeLoaded => ResourceManager.GetString("TimeLoaded", Culture);

        internal static string Title => ResourceManager.GetString("Title", Culture);

        internal static string TxPH => ResourceManager.GetString("TxPH", Culture);

        internal static string TxPHFrontAxle => ResourceManager.GetString("TxPHFrontAxle", Culture);

        internal static string TxPHRearAxle => ResourceManager.GetString("TxPHRearAxle", Culture);

        internal static string Tyre => ResourceManager.GetString("Tyre", Culture);

        internal static string TyreRemovalConfirmation => ResourceManager.GetString("TyreRemovalConfirmation", Culture);

        internal static string TyreRemovalConfirmationDialogCaption => ResourceManager.GetString("TyreRemovalConfirmationDialogCaption", Culture);
    }
}
