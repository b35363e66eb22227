/*
 * Event data naming the orientation and direction of a zoom or pan. Both setters are internal, so
 * only this assembly fills them in.
 */
using System;
using Melmevo.WPF.Controls;

namespace Melmevo.Charts
{
    public class ChartZoomedOrPannedEventArgs : EventArgs
    {
        #region Public Properties
        public ZoomOrientation Orientation { get; internal set; }

        /// <summary>
        /// Direction is nullable and stays null unless code in this assembly sets it.
        /// </summary>
        public ZoomDirection? Direction { get; internal set; }
        #endregion
    }
}
