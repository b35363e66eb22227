using System.Reflection;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>A colour the run is always drawn in (its line colour), whatever its session's; none unless the plug-in says.</summary>
        protected virtual Color? FixedRegionColor => null;

        /// <summary>Tells the grid that every result column of the run may have changed.</summary>
        protected void RefreshAllProperties()
        {
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetCustomAttribute(typeof(ResultColumnAttribute)) != null)
                {
                    OnPropertyChanged(property.Name);
                }
            }
        }
    }
}
