/*
 * Declares the contract of a measure-tool window view model: copy and CSV-export commands, the
 * selected series among its collection, a title, a cursor-move request, and the measure-tool
 * column choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement
{

    public interface IMeasureToolWindowViewModel
    {
        MelmevoCommand CopyCommand { get; }
        MelmevoCommand ExportToCsvCommand { get; }

        // Currently selected series - which is shown in the table control
        MeasurementSeries SelectedSeries { get; set; }
        List<MeasurementSeries> SeriesCollection { get; }

        String Title { get; }

        void RequestUpdateCursorToPosition(double newPosition);
    }

    public enum MeasureToolColumn
    {
        Maximum,
        Minimum,
        other
    }
    
}
