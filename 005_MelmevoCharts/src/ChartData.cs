/*
 * Abstract chart-data base holding an assembly-internal Local flag that starts true.
 */
namespace Melmevo.Charts
{
    public abstract class ChartData
    {
        private bool local = true;
        internal bool Local
        {
            get { return this.local; }
            set { this.local = value; }
        }

    }
}
