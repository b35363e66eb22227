namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using Melmevo.Comms.Serial.ComPort;
    using static Melmevo.FileRoutines.LaneDefinition;
    using Geodetic = Melmevo.Geodetics.Geodetic;
    using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

    public partial class LinesSurvey
    {
        /// <summary>
        /// A line survey started from the ADAS page, which gives no GPS engine details (the GNSS
        /// optimisation is then not shown).
        /// </summary>
        public LinesSurvey(
            string title,
            (string LineFileName, Geodetic Reference, IList<LocalTangentPlane>)? line,
            LaneTypeIndicator lineType,
            Action<(Geodetic Reference, IEnumerable<LocalTangentPlane> Points, LaneTypeIndicator RequiredLineType, int TrackEntryPoint, string CurrentFileName)> setLineData,
            Action cancelSurveyMode,
            ComPort port,
            IVBoxApi api,
            bool isImuInUse)
            : this(title, line, lineType, setLineData, cancelSurveyMode, port, api, null, 0, isImuInUse)
        {
        }
    }
}
