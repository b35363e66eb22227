/*
 * Holds one speed and force pair for a coastdown report. The raw doubles are kept for calculation,
 * and the string properties round the values for display according to the user's unit settings.
 */
using System.Diagnostics;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    public class ReportSpeedVsForce : ReportDataBase
    {
        #region Private Members

        private double speed;
        private double force;
        #endregion
        /// <summary>
        /// Both values are stored unchanged, and null is passed to the ReportDataBase constructor.
        /// </summary>
        public ReportSpeedVsForce(double speed, double force) : base(null)
        {
            this.speed = speed;
            this.force = force;
        }
        #region Public Members

        /// <summary>
        /// Gets the Speed for which the force is calculated.
        /// </summary>
        public double Speed { get { return speed; } }

        /// <summary>
        /// Gets the Average Force.
        /// </summary>
        public double Force { get { return force; } }


        #endregion

        public string ForceAsString
        {
            [DebuggerStepThrough]
            get
            {
                // Rounded through CommonFunctions on each get using the force unit type;
                // SpeedAsString does the same with the speed type.
                return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(force, ParameterUnitType.Force).ToString();
            }
        }

        public string SpeedAsString
        {
            [DebuggerStepThrough]
            get
            {
                return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(speed, ParameterUnitType.Speed).ToString();
            }
        }
    }
}
