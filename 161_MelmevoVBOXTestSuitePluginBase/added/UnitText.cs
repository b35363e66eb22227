using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A caption followed by its unit in brackets: the fixed unit where one is given, else the
    /// user's unit for the unit type (UnitsCache), e.g. "Max speed (km/h)". A caption without a
    /// unit is shown alone.
    /// </summary>
    public class UnitText : TextBlock
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(UnitText), new PropertyMetadata(null, OnTextPartChanged));

        public static readonly DependencyProperty UnitOptionProperty =
            DependencyProperty.Register(nameof(UnitOption), typeof(ParameterUnitType), typeof(UnitText), new PropertyMetadata(ParameterUnitType.None, OnTextPartChanged));

        public static readonly DependencyProperty FixedUnitProperty =
            DependencyProperty.Register(nameof(FixedUnit), typeof(string), typeof(UnitText), new PropertyMetadata(null, OnTextPartChanged));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public ParameterUnitType UnitOption
        {
            get => (ParameterUnitType)GetValue(UnitOptionProperty);
            set => SetValue(UnitOptionProperty, value);
        }

        public string FixedUnit
        {
            get => (string)GetValue(FixedUnitProperty);
            set => SetValue(FixedUnitProperty, value);
        }

        /// <summary>The caption with its unit, as text.</summary>
        public string Html => ComposeText();

        private static void OnTextPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var unitText = (UnitText)d;
            unitText.Text = unitText.ComposeText();
        }

        private string ComposeText()
        {
            string unit = string.IsNullOrEmpty(FixedUnit) ? UnitTextOf(UnitOption) : FixedUnit;
            return string.IsNullOrEmpty(unit) ? Caption : Caption + " (" + unit + ")";
        }

        private static string UnitTextOf(ParameterUnitType unitType)
        {
            switch (unitType)
            {
                case ParameterUnitType.Acceleration:
                    return UnitsCache.AccelUnitText;
                case ParameterUnitType.Angle:
                    return UnitsCache.AngleUnitText;
                case ParameterUnitType.Distance:
                    return UnitsCache.DistanceUnitText;
                case ParameterUnitType.Latitude:
                case ParameterUnitType.Longitude:
                    return UnitsCache.LatLongUnitText;
                case ParameterUnitType.Temperature:
                    return UnitsCache.TempUnitText;
                case ParameterUnitType.Pressure:
                    return UnitsCache.PressureUnitText;
                case ParameterUnitType.Mass:
                    return UnitsCache.MassUnitText;
                case ParameterUnitType.Sound:
                    return UnitsCache.SoundUnitText;
                case ParameterUnitType.Speed:
                    return UnitsCache.SpeedUnitText;
                default:
                    return null;
            }
        }
    }
}
