using System;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class TestRunResultBase
    {
        /// <summary>
        /// The run's fixed columns (a property whose ResultColumn names its TestResultColumnContent)
        /// take their values from the test setup's result: the test time, the distance travelled,
        /// the speeds at the start and the end (km/h) and the average acceleration between them (g).
        /// The acceleration, deceleration and ADAS tests have no code of their own for these; a
        /// plug-in that works one out itself sets it afterwards (OnResultRecieved).
        /// </summary>
        internal void SetResultContentColumns(ITestResult result)
        {
            if (result == null)
            {
                return;
            }

            double testTime = result.TestTime;
            double startSpeed = result.StartOfTest.SpeedKmh;
            double endSpeed = result.EndOfTest.SpeedKmh;
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || !(property.GetCustomAttribute(typeof(ResultColumnAttribute)) is ResultColumnAttribute column) || column.TestResultContent == null)
                {
                    continue;
                }

                double? value;
                switch (column.TestResultContent.Value)
                {
                    case TestResultColumnContent.TestTime:
                        value = testTime;
                        break;
                    case TestResultColumnContent.DistanceTravelled:
                        value = result.DistanceTravelled;
                        break;
                    case TestResultColumnContent.StartSpeed:
                        value = startSpeed;
                        break;
                    case TestResultColumnContent.EndSpeed:
                        value = endSpeed;
                        break;
                    case TestResultColumnContent.AverageAcceleration:
                        value = testTime > 0 ? (endSpeed - startSpeed) * SpeedConstants.KilometresPerHourToMetresPerSecond / testTime / AccelerationConstants.GToMetresPerSecondSquared : (double?)null;
                        break;
                    default:
                        value = null;
                        break;
                }

                if (value.HasValue)
                {
                    property.SetValue(this, InPropertyType(value.Value, property.PropertyType));
                }
            }
        }

        /// <summary>The value as the property's type: a number, or a unit type made from it (its conversion from double).</summary>
        private static object InPropertyType(double value, Type propertyType)
        {
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(double))
            {
                return value;
            }

            MethodInfo conversion = type.GetMethod("op_Implicit", new[] { typeof(double) }) ?? type.GetMethod("op_Explicit", new[] { typeof(double) });
            return conversion != null ? conversion.Invoke(null, new object[] { value }) : Convert.ChangeType(value, type);
        }
    }
}
