namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>The value of a column by its binding name, read as the grid reads it: through the dynamic member lookup, so a column that no property holds resolves to GetLateBindingPropertyValue.</summary>
        public object GetPropertyValueForDynamicColumn(string propertyName)
        {
            return GetDynamicPropertyValue(propertyName);
        }
    }
}
