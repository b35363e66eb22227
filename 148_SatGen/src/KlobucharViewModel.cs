/*
 * Holds the eight Klobuchar alpha and beta coefficients for editing, each split into a mantissa
 * and a power-of-ten exponent. LoadCoefficients records the model and, for Klobuchar, reads two
 * coefficient arrays from loosely typed stored data, falling back to the defaults of a new
 * Klobuchar object. SaveCoefficients multiplies each pair back out into two four-value double
 * arrays. Revert, also reachable through RevertCommand, reloads the defaults for the current
 * model. Other models leave the coefficients untouched and save as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.WPF.Utilities;

internal class KlobucharViewModel : BaseViewModel
{
    //
    // Backing fields
    //
    private CoefficientValue _alpha0;

    private CoefficientValue _alpha1;

    private CoefficientValue _alpha2;

    private CoefficientValue _alpha3;

    private CoefficientValue _beta0;

    private CoefficientValue _beta1;

    private CoefficientValue _beta2;

    private CoefficientValue _beta3;

    /// <summary>
    /// Set by LoadCoefficients and read by Revert and SaveCoefficients to decide whether any
    /// coefficients apply.
    /// </summary>
    private AtmosphericModel _atmosphericModel;
    private readonly ICommand _revertCommand;

    //
    // Constructors
    //
    public KlobucharViewModel()
    {
        // The command parameter is ignored; running the command always reloads the defaults for
        // the current model.
        _revertCommand = new RelayCommand(new Action<object>(Revert));
    }

    //
    // Properties
    //
    public AtmosphericModel Model
    {
        get => _atmosphericModel;
        private set => _atmosphericModel = value;
    }

    /// <summary>
    /// Each coefficient setter replaces the whole CoefficientValue object and calls
    /// OnPropertyChangedUI with its own property name; all eight follow this pattern.
    /// </summary>
    public CoefficientValue KlobucharAlpha0
    {
        get => _alpha0;
        set
        {
            _alpha0 = value;
            OnPropertyChangedUI(nameof(KlobucharAlpha0));
        }
    }

    public CoefficientValue KlobucharAlpha1
    {
        get => _alpha1;
        set
        {
            _alpha1 = value;
            OnPropertyChangedUI(nameof(KlobucharAlpha1));
        }
    }

    public CoefficientValue KlobucharAlpha2
    {
        get => _alpha2;
        set
        {
            _alpha2 = value;
            OnPropertyChangedUI(nameof(KlobucharAlpha2));
        }
    }

    public CoefficientValue KlobucharAlpha3
    {
        get => _alpha3;
        set
        {
            _alpha3 = value;
            OnPropertyChangedUI(nameof(KlobucharAlpha3));
        }
    }

    public CoefficientValue KlobucharBeta0
    {
        get => _beta0;
        set
        {
            _beta0 = value;
            OnPropertyChangedUI(nameof(KlobucharBeta0));
        }
    }

    public CoefficientValue KlobucharBeta1
    {
        get => _beta1;
        set
        {
            _beta1 = value;
            OnPropertyChangedUI(nameof(KlobucharBeta1));
        }
    }

    public CoefficientValue KlobucharBeta2
    {
        get => _beta2;
        set
        {
            _beta2 = value;
            OnPropertyChangedUI(nameof(KlobucharBeta2));
        }
    }

    public CoefficientValue KlobucharBeta3
    {
        get => _beta3;
        set
        {
            _beta3 = value;
            OnPropertyChangedUI(nameof(KlobucharBeta3));
        }
    }

    public ICommand RevertCommand => _revertCommand;

    public void LoadCoefficients(AtmosphericModel model, object[] modelData)
    {
        // Stored even when the model is not Klobuchar, so a later Revert or save follows this
        // model.
        Model = model;
        switch (Model)
        {
            case AtmosphericModel.Unknown:
            default:
                // The coefficient properties keep whatever values they held before.
                return;
            case AtmosphericModel.Klobuchar:
                double[] alphas = null;
                double[] betas = null;
                // Both entries must share one of three shapes: typed double arrays (as
                // SaveCoefficients produces), object arrays of boxed numbers, or JSON arrays.
                // Mixed or other shapes leave both arrays null and fall to the defaults.
                if (modelData != null && modelData.Length >= 2)
                {
                    if (modelData[0] is double[] && modelData[1] is double[])
                    {
                        alphas = (double[])modelData[0];
                        betas = (double[])modelData[1];
                    }
                    else if (modelData[0] is object[] && modelData[1] is object[])
                    {
                        // Entries that are not boxed numbers are dropped, so the result can hold
                        // fewer than four values.
                        alphas = ((object[])modelData[0]).Where(o => o is double or float or decimal or int or long or short or byte).Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray();
                        betas = ((object[])modelData[1]).Where(o => o is double or float or decimal or int or long or short or byte).Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray();
                    }
                    else if (modelData[0] is JArray alphasArray && modelData[1] is JArray betasArray)
                    {
                        // A null conversion becomes an empty array rather than null, so it does
                        // not bring in the defaults.
                        alphas = new List<double>(alphasArray.ToObject<double[]>() ?? []).ToArray();
                        betas = new List<double>(betasArray.ToObject<double[]>() ?? []).ToArray();
                    }
                }

                // Only the side that did not resolve is replaced. In this code both sides resolve
                // together or not at all, so both come from the defaults.
                if (alphas == null || betas == null)
                {
                    Klobuchar klobuchar = new Klobuchar();
                    alphas ??= klobuchar.Alpha;
                    betas ??= klobuchar.Beta;
                }

                // Each array needs at least four entries. Extra entries are ignored, and fewer
                // raise IndexOutOfRangeException, as with a filtered object array that lost
                // entries or an empty JSON array.
                KlobucharAlpha0 = new CoefficientValue(alphas[0]);
                KlobucharAlpha1 = new CoefficientValue(alphas[1]);
                KlobucharAlpha2 = new CoefficientValue(alphas[2]);
                KlobucharAlpha3 = new CoefficientValue(alphas[3]);
                KlobucharBeta0 = new CoefficientValue(betas[0]);
                KlobucharBeta1 = new CoefficientValue(betas[1]);
                KlobucharBeta2 = new CoefficientValue(betas[2]);
                KlobucharBeta3 = new CoefficientValue(betas[3]);
                break;
        }
    }

    public void Revert()
    {
        // An empty array has fewer than two entries, so both alphas and betas fall back to the
        // Klobuchar defaults.
        LoadCoefficients(Model, []);
    }

    public void SaveCoefficients(out AtmosphericModel model, out object[] data)
    {
        model = Model;
        // Non-Klobuchar models report an empty array.
        data = [];
        switch (Model)
        {
            case AtmosphericModel.Unknown:
            default:
                return;
            case AtmosphericModel.Klobuchar:
                // Two four-value double arrays in the same shape that the first branch of
                // LoadCoefficients accepts, so a save followed by a load round-trips the rounded
                // values.
                data =
                [
                    new[]
                    {
                        KlobucharAlpha0.GetValue(),
                        KlobucharAlpha1.GetValue(),
                        KlobucharAlpha2.GetValue(),
                        KlobucharAlpha3.GetValue()
                    },
                    new[]
                    {
                        KlobucharBeta0.GetValue(),
                        KlobucharBeta1.GetValue(),
                        KlobucharBeta2.GetValue(),
                        KlobucharBeta3.GetValue()
                    }
                ];
                return;
        }
    }

    //
    // Command handlers
    //
    private void Revert(object parameter)
    {
        Revert();
    }

    /// <summary>
    /// An editable number kept as a mantissa and a power-of-ten exponent; each setter notifies
    /// under its own property name.
    /// </summary>
    public class CoefficientValue : BaseViewModel
    {
        //
        // Backing fields
        //
        private double _value;
        /// <summary>
        /// Both parts stay zero when parsing fails, so GetValue then returns zero.
        /// </summary>
        private int _exponent;

        //
        // Constructors
        //
        public CoefficientValue(double value)
        {
            // The format keeps one integer digit and at most two decimals, rounding the rest. For
            // example, 1.1176E-8 formats as "1.12E-8", giving Value 1.12 and Exponent -8, and
            // -5.96E-8 keeps its sign in the Value group. Zero formats as "0E+0", giving zero for
            // both parts.
            System.Text.RegularExpressions.Match match = Regex.Match(value.ToString("0.##E+0", CultureInfo.InvariantCulture), @"(?<Value>[\-0-9.]+)E(?<Exponent>[\-+0-9]+)");
            if (!match.Success)
            {
                // Text with no exponent part, such as "NaN", does not match and leaves both parts
                // at zero.
                return;
            }

            if (!match.Groups.ContainsKey("Value"))
            {
                return;
            }

            if (!match.Groups.ContainsKey("Exponent"))
            {
                return;
            }

            double valuePart;
            int exponentPart;
            if (!double.TryParse(match.Groups["Value"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valuePart))
            {
                return;
            }

            // NumberStyles.Integer accepts a leading sign, so "+4" parses as 4 and "-8" as -8.
            if (!int.TryParse(match.Groups["Exponent"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out exponentPart))
            {
                return;
            }

            Value = valuePart;
            Exponent = exponentPart;
        }

        //
        // Properties
        //
        public double Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
                this.OnPropertyChangedUI(nameof(Value));
            }
        }

        public int Exponent
        {
            get
            {
                return this._exponent;
            }

            set
            {
                this._exponent = value;
                this.OnPropertyChangedUI(nameof(Exponent));
            }
        }

        public double GetValue()
        {
            // Rebuilds the number as mantissa times ten to the exponent, so 1.12 and -8 give about
            // 1.12E-8. Precision lost to rounding in the constructor is not recovered.
            return Value * Math.Pow(10, Exponent);
        }
    }
}
