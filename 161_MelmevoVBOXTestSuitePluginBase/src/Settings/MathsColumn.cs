/*
 * A user-defined result column, serialised by data contract, with a GUID-based Key, name, unit,
 * expression and the expression elements it uses. ToGridColumnInfo turns it into a grid column
 * keyed by Key. Evaluate computes its value for one test result: it builds a number for each
 * element from run statistics or other grid columns, converts it to user units, and passes the
 * dictionary to ExpressionEvaluator. It returns null when any element can't be valued or
 * evaluation throws.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.MathsChannel;
using Melmevo.WPF.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Resources;
using System.Runtime.Serialization;
using static Melmevo.Utilities.Extensions;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Only id, name, unit, expression and elementsUsed are serialised; ExpressionError is not
    /// stored.
    /// </summary>
    [DataContract]
    public class MathsColumn : INotifyPropertyChanged
    {
        /// <summary>
        /// Set new in the constructor and copied by Clone, so a clone has the same Key as its
        /// source.
        /// </summary>
        [DataMember]
        private Guid id;

        public MathsColumn()
        {
            this.id = Guid.NewGuid();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.PropertyChanged.Raise(this, "Name");
                }
            }
        }

        public string Key
        {
            get
            {
                return this.id.ToString();
            }
        }

        [DataMember]
        private string unit;
        public string Unit
        {
            get { return unit; }
            set
            {
                if (this.unit != value)
                {
                    this.unit = value;
                    this.PropertyChanged.Raise(this, "Unit");
                }
            }
        }

        [DataMember]
        private string expression;
        public string Expression
        {
            get { return expression; }
            set
            {
                if (this.expression != value)
                {
                    this.expression = value;
                    this.PropertyChanged.Raise(this, "Expression");
                }
            }
        }

        private string expressionError;
        public string ExpressionError
        {
            get { return this.expressionError; }
            set
            {
                // Unlike the other setters, raises PropertyChanged even when the value is
                // unchanged.
                this.expressionError = value;
                this.PropertyChanged.Raise(this, "ExpressionError");
            }
        }

        [DataMember]
        private ReadOnlyCollection<ExpressionElement> elementsUsed;

        /// <summary>
        /// The grid binds this column by Key; columnOrder and Unit go into the result-column
        /// attribute, and Name is passed through ResourceMapper.
        /// </summary>
        internal MultipleRunsTest.GridColumnInfo ToGridColumnInfo(MultipleRunsTest.MultipleRunsTestViewModel plugin, int columnOrder)
        {
            return new MultipleRunsTest.GridColumnInfo(plugin, this.Key,
                ParameterUnitType.None, null, new MultipleRunsTest.ResultColumnAttribute(columnOrder, Unit), new ResourceMapper(Name), false, false, null, null, null, this.Expression);
        }

        public MathsColumn Clone()
        {
            // The constructor's new GUID is overwritten with this id, and ElementsUsed refers to
            // the same collection instance as the source.
            return new MathsColumn()
            {
                id = this.id,
                Name = this.name,
                Unit = this.unit,
                Expression = this.expression,
                ElementsUsed = this.elementsUsed
            };
        }

        public ReadOnlyCollection<ExpressionElement> ElementsUsed
        {
            get { return this.elementsUsed; }
            set
            {
                if (this.elementsUsed != value)
                {
                    this.elementsUsed = value;
                    this.PropertyChanged.Raise(this, "ElementsUsed");
                }
            }
        }

        public DataWithoutUnit? Evaluate(MultipleRunsTest.TestRunResultBase result)
        {
            // With an empty expression the evaluator stays null, so the call at the end throws and
            // the catch returns null.
            Melmevo.MathsChannel.ExpressionEvaluator evaluator = expression != null && expression != "" ? new Melmevo.MathsChannel.ExpressionEvaluator(Expression, true) : null;
            var elementValues = new System.Collections.Generic.Dictionary<string, double>();
            foreach (ExpressionElement element in this.ElementsUsed)
            {
                bool elementAdded = false;
                if (element.Type == ExpressionElementType.StandardChannel || element.Type == ExpressionElementType.AdditionalChannel)
                {
                    double? val = null;
                    //For channel & maths channel we need to get the value.
                    if (result?.RunComplete == true)
                    {
                        switch (element.Mode)
                        {
                            case ElementMode.MathsChannelAvgAtEnd:
                                val = result.GetAvgValueFromStartOfTest(element.ExpressionFriendlyName, true);
                                break;
                            case ElementMode.MathsChannelMaxAtEnd:
                                val = result.GetMaxValueFromStartOfTest(element.ExpressionFriendlyName, true)?.Item1;
                                break;
                            case ElementMode.MathsChannelMinAtEnd:
                                val = result.GetMinValueFromStartOfTest(element.ExpressionFriendlyName, true)?.Item1;
                                break;
                            case ElementMode.MathsChannelRangeAtEnd:
                                // Range is max minus min; if either is missing the result is null,
                                // and the element becomes 0.
                                val = result.GetMaxValueFromStartOfTest(element.ExpressionFriendlyName, true)?.Item1 - result.GetMinValueFromStartOfTest(element.ExpressionFriendlyName, true)?.Item1;
                                break;
                            case ElementMode.MathsChannelStartValue:
                                val = result.GetValueAtStartOfTest(element.ExpressionFriendlyName, true);
                                break;
                            case ElementMode.MathsChannelStdDev:
                                val = result.GetStdDevFromStartOfTest(element.ExpressionFriendlyName, true);
                                break;
                            case ElementMode.MathsChannelEndValue:
                                val = result.GetValueAtEndOfTest(element.ExpressionFriendlyName, true);
                                break;
                        }
                    }

                    //Convert value to user unit.
                    ChannelInfo channel = result?.Parent.Parent.AvailableChannels.Find(c => c.Channel.ToMathematicalExpressionFriendlyString() == element.ExpressionFriendlyName);
                    // When a matching channel is found the value is converted to the user's unit;
                    // otherwise the raw value is used.
                    double v = 0;
                    if (val != null)
                    {
                        v = channel != null ? CommonFunctions.Instance.ConvertToUserUnit(val.Value, channel, false) : val.Value;
                    }

                    // Values are keyed by InsertText, the text the expression uses to refer to the
                    // element.
                    elementValues.Add(element.InsertText, v);
                    elementAdded = true;
                }
                else if (element.Type == ExpressionElementType.Column)
                {
                    // Finds the grid column whose binding name, converted to expression-friendly
                    // form, equals the element's name.
                    MultipleRunsTest.GridColumnInfo column = result.Parent.GridColumns.Find(c => element.ConvertToExpressionFriendlyString(c.BindingPropertyName) == element.ExpressionFriendlyName);
                    if (column != null)
                    {
                        object propValue = result.GetPropertyValue(column);
                        if (propValue != null)
                        {
                            // A value that won't convert to double is swallowed, leaving the
                            // element unadded, so Evaluate returns null.
                            try
                            {
                                double dVal = Convert.ToDouble(propValue);
                                if (column.UnitType != ParameterUnitType.None)
                                {
                                    dVal = CommonFunctions.Instance.ConvertToUserUnit(dVal, column.UnitType, false);
                                }
                                elementValues.Add(element.InsertText, dVal);
                                elementAdded = true;
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                // Any element without a value makes the whole column null, so a partial result is
                // never evaluated.
                if (!elementAdded)
                {
                    return null;
                }
            }
            try
            {
                // Any failure in the evaluator or the cast is caught and returned as null.
                return (DataWithoutUnit)evaluator.Evaluate(elementValues);
            }
            catch
            {
                return null;
            }

        }
    }
}
