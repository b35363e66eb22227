using System;
using System.Collections.Generic;
using System.Windows.Input;
using Melmevo.DataSource;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interface for implementing a Dashboard control.
    /// </summary>
    public interface IDashboardControl
    {
        /// <summary>
        /// Gets or sets the Data Type accepted by this control.
        /// </summary>
        Controls.DashboardDataType DataType { get; set; }

        /// <summary>
        /// Gets the Default Width.
        /// </summary>
        double DefaultConstantWidth { get; }

        /// <summary>
        /// Gets the Default Height.
        /// </summary>
        double DefaultHeight { get; }

        /// <summary>
        /// Gets the Default lined Width.
        /// </summary>
        double DefaultWidth { get; }

        /// <summary>
        /// Tells the host whether this control must keep its width-to-height proportion when
        /// resized.
        /// </summary>
        bool PreserveAspectRatio { get; }

        /// <summary>
        /// Gets the Settings Controls to display for this control.
        /// </summary>
        List<SettingParameter> SettingParameters { get; }

        /// <summary>
        /// Whether NaN may appear in the Value of the tuples given to SetValue; a control returning
        /// false relies on the caller to leave NaN out.
        /// </summary>
        bool SupportsNaNValue { get; }

        /// <summary>
        /// Method in which a value can be set from a DashboardControl.
        /// </summary>
        /// <param name="args">DashBoardDataEventArgs object containing the data to be used.</param>
        void SetValue(DashBoardDataEventArgs args, (TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory)[] values);

        /// <summary>
        /// Method called whenever the selected Units dataContext property has changed.
        /// </summary>
        void UnitChanged();

        /// <summary>
        /// Method called when any settings have been commited.
        /// </summary>
        void SettingsCommited();


        /// <summary>
        /// Called once a resize is over, apart from any size changes along the way.
        /// </summary>
        void GaugeSizeChangeFinished();

        /// <summary>
        /// Declared directly rather than through IDisposable, so a using block or an IDisposable
        /// cast does not reach it; call it explicitly.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Mouse input on the gauge is passed in through these calls, each with the matching WPF
        /// event args.
        /// </summary>
        void MouseWheelOnGauge(MouseWheelEventArgs e);

        void LeftMouseButtonDownOnGauge(MouseButtonEventArgs e);

        void LeftMouseButtonUpOnGauge(MouseButtonEventArgs e);

        void MouseMoveOnGauge(MouseEventArgs e);

        void LeftMouseButtonDoubleClickOnGauge(MouseButtonEventArgs e);

        /// <summary>
        /// Tuple element names exist only at compile time; at runtime the parts are Item1, Item2
        /// and Item3, in that order.
        /// </summary>
        IEnumerable<(string OptionText, string OptionValue, Action selectAction)> ContextMenuOptions { get; }
    }

    /// <summary>
    /// Interface for implementing a LineGraph Dashboard control.
    /// </summary>
    public interface ILineGraph
    {
        /// <summary>
        /// Gets or sets a value indicating whether to show the whole trace from the being of the file.
        /// </summary>
        bool ShowFromBeginning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating The Time in Seconds of the Graph Axis.
        /// </summary>
        double TimeRangeInSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating Update the Displayed Graph when using Slide mode.
        /// </summary>
        bool UpdateWhenMoving { get; set; }
    }

    /// <summary>
    /// Interface for implementing a Level Bar Dashboard control.
    /// </summary>
    public interface ILevelBar
    {
        /// <summary>
        /// Gets or sets the Total number of bars.
        /// </summary>
        int TotalBars { get; set; }
    }

    /// <summary>
    /// Interface for implementing a Linear Target Gauge Dashboard control.
    /// </summary>
    public interface ILinearTargetGauge
    {
        /// <summary>
        /// Gets or sets the top value within the target range.
        /// </summary>
        double TargetValue { get; set; }

        /// <summary>
        /// Gets or sets tolerance (+/-) of the target.
        /// </summary>
        double Tolerance { get; set; }


        /// <summary>
        /// Gets or sets the Width of this Target Range.
        /// </summary>
        double TargetRange { get; set; }
    }

    /// <summary>
    /// Interface for implementing an Angular Meter Dashboard control.
    /// </summary>
    public interface IAngularMeter
    {
        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        double MinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        double MaxValue { get; set; }
    }
}
