/*
 * Abstract base for chart data that carries one flag, Local. The flag starts true and can be read
 * or changed only inside this assembly.
 */
using Melmevo.WPF.Controls.Axes;

namespace Melmevo.Charts
{
    public abstract class ChartData
    {
        #region Private Fields
        private bool local = true;
        #endregion

        #region Protected Constructors
        /// <summary>
        /// The constructor is protected, so only derived types can create instances.
        /// </summary>
        protected ChartData() { }
        #endregion

        #region Internal Properties
        internal bool Local
        {
            get { return local; }
            set { local = value; }
        }
        #endregion
    }
}
