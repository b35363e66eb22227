/*
 * Code-behind for a control that holds two child point controls and disposes both once, whether
 * Dispose is called directly or the finalizer runs. A pair of preview mouse handlers marks a
 * checkbox as checked when the left button is released over the same checkbox that last got a left
 * press. Two binding converters feed surveyed points to the view. One keeps only vehicle points
 * from a collection. The other builds vehicle points from a list of ADAS points and an origin.
 * Both converters work one way only.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.VBox.Setup;
using Melmevo.Geodetics;
using GFX = System.Windows.Media;
using System.Windows.Data;
using System.Drawing.Imaging;
using Infralution.Localization.Wpf;
using System.Collections.Generic;
using Melmevo.Controls;
using System.Windows.Media.Media3D;

namespace Melmevo.SetupUI.VBOX3iv2 {
    public partial class VehicleSurveyReorderedPointsSelectionControl : UserControl, IDisposable {
        public VehicleSurveyReorderedPointsSelectionControl() {
            InitializeComponent();
        }

        ~VehicleSurveyReorderedPointsSelectionControl() {
            Dispose();
        }

        /// <summary>
        /// Guards DisposeOfThis so the child controls are disposed at most once across Dispose and
        /// finalizer calls.
        /// </summary>
        private bool disposed { get; set; } = false;

        public void Dispose() {
            DisposeOfThis();
            // Once the children are disposed the finalizer has nothing left to do, so it is
            // skipped.
            GC.SuppressFinalize(this);
        }

        private void DisposeOfThis() {
            if (!disposed) {
                disposed = true;
                surveyedPointsControl.Dispose();
                reorderedPointsControl.Dispose();
            }
        }
        /// <summary>
        /// Holds the checkbox that last got a left press. On release it is compared with the
        /// sender, so a press on one checkbox followed by a release on another does nothing.
        /// </summary>
        private CheckBox MouseDownCheckBox = null;
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (sender is CheckBox c) {
                MouseDownCheckBox = c;
            }
        }

        private void CheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (sender is CheckBox c) {
                if (MouseDownCheckBox == c) {
                    // This handler only ever sets the checkbox to checked and never clears it.
                    c.IsChecked = true;
                };
            }
        }
    }

    internal class SurveyedPointToVehiclePointsOnlyConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is ObservableCollection<SurveyedPoint> c) {
                // The result is a new collection, so adding to it or removing from it does not
                // change the bound source collection.
                return new ObservableCollection<SurveyedPoint>(c.Where(p => p.PointType == SurveyedPointType.VehiclePoint));
            }
            // Any value that is not a SurveyedPoint collection, including null, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // The binding is one way, so writing back always throws.
            throw new NotImplementedException();
        }
    }

    internal class AdasPointToSurveyedVehiclePointConverter : System.Windows.Data.IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // values[0] must be the ADAS point list and values[1] the origin. If either is not yet
            // of that type, the result is null. Otherwise each ADAS point becomes a vehicle-type
            // SurveyedPoint built with the same origin.
            if (values[0] is List<AdasPoint> adasPoints && values[1] is Geodetic origin)
                return new ObservableCollection<SurveyedPoint>(adasPoints.Select(p => new SurveyedPoint(SurveyedPointType.VehiclePoint, p, origin)));
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
