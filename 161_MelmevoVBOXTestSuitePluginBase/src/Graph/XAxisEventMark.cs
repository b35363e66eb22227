/*
 * Holds the data for an event marker on a graph's x-axis: an identifier, an owning session, an
 * optional label or clickable image, and a position. The position is given either as an event time
 * or as a value on an x-axis channel. XAxisEventMark cannot change after construction and can only
 * be created inside this assembly. XAxisEventPosition is a settable counterpart that carries a
 * numeric Position together with label and image settings.
 */
using System;
using System.Windows.Media;
using Melmevo.Charts;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Which fields are filled depends on the constructor: the time-based one leaves the axis
    /// channel and value empty, and the axis-based one leaves the test id null.
    /// </summary>
    public class XAxisEventMark
    {
        private string id;
        private TimeSeconds eventTime;
        private string sessionKey;
        private string label;
        private double? xAxisValueInBaseUnit;
        private MelmevoChannel xAxisChannel;
        private bool alwaysShowLabel;
        private bool bindItWithSessionOrRegionColour;
        private Guid? testId;
        private ImageSource imageInsteadOfLabel;
        private Action<ThresholdLineIconClickedEventArgs> imageClickCallBack;

        /// <summary>
        /// Time-based mark; XAxisChannel and XAxisValueInBaseUnit stay null.
        /// </summary>
        internal XAxisEventMark(string EventMarkId, TimeSeconds eventTime, string sessionKey, Guid? testId = null, string label = null, bool alwaysShowLabel = false, bool bindItWithSessionOrRegionColour = false, ImageSource imageInsteadOfLabel = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
        {
            id = EventMarkId;
            this.eventTime = eventTime;
            this.sessionKey = sessionKey;
            this.label = label;
            this.alwaysShowLabel = alwaysShowLabel;
            this.bindItWithSessionOrRegionColour = bindItWithSessionOrRegionColour;
            this.testId = testId;
            this.imageInsteadOfLabel = imageInsteadOfLabel;
            this.imageClickCallBack = imageClickCallBack;
        }

        /// <summary>
        /// Axis-value mark. EventTime is filled only when the axis channel is the trigger-time
        /// channel, and then the base-unit value is used directly as the time. For any other
        /// channel, or a null channel, EventTime keeps its type's default value.
        /// </summary>
        internal XAxisEventMark(string EventMarkId, string sessionKey, MelmevoChannel xaxisChannel, double xaxisValueInBaseUnit, string label = null, bool alwaysShowLabel = false, bool bindItWithSessionOrRegionColour = false, ImageSource imageInsteadOfLabel = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
        {
            id = EventMarkId;
            this.sessionKey = sessionKey;
            xAxisChannel = xaxisChannel;
            xAxisValueInBaseUnit = xaxisValueInBaseUnit;
            this.label = label;
            this.alwaysShowLabel = alwaysShowLabel;
            this.bindItWithSessionOrRegionColour = bindItWithSessionOrRegionColour;
            if (xaxisChannel is not null && xaxisChannel.StandardChannel == VBoxChannel.TriggerTimeSec && xAxisValueInBaseUnit.HasValue)
            {
                eventTime = (TimeSeconds)xAxisValueInBaseUnit.Value;
            }
            this.imageInsteadOfLabel = imageInsteadOfLabel;
            this.imageClickCallBack = imageClickCallBack;
        }

        public string Id
        {
            get { return id; }
        }

        public string SessionKey
        {
            get { return sessionKey; }
        }

        public Guid? TestID
        {
            get { return testId; }
        }

        public TimeSeconds EventTime
        {
            get { return eventTime; }
        }

        public string Label
        {
            get { return label; }
        }

        public double? XAxisValueInBaseUnit
        {
            get { return xAxisValueInBaseUnit; }
        }

        public MelmevoChannel XAxisChannel
        {
            get { return xAxisChannel; }
        }

        public bool AlwaysShowLabel
        {
            get { return alwaysShowLabel; }
        }

        public bool BindItWithSessionOrRegionColour
        {
            get { return bindItWithSessionOrRegionColour; }
        }

        public ImageSource ImageInsteadOfLabel
        {
            get { return imageInsteadOfLabel; }
        }

        /// <summary>
        /// Null unless one was passed to the constructor.
        /// </summary>
        public Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack
        {
            get { return imageClickCallBack; }
        }
    }

    /// <summary>
    /// Every property is freely settable, and nothing here checks that EventMarkID matches an
    /// existing mark or that Position lies on the axis.
    /// </summary>
    public class XAxisEventPosition
    {
        public string EventMarkID { get; set; }

        public double Position { get; set; }

        public string Label { get; set; }

        public bool AlwaysShowLabel { get; set; }

        public bool TieWithDataSeriesColour { get; set; }

        public ImageSource ImageInsteadOfLabel { get; set; }

        public Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack { get; set; }
    }
}
