using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>Tells of a changed property, on the dispatcher's queue when <paramref name="beginInvoke"/> is set.</summary>
        protected void OnPropertyChanged(string propertyName, bool beginInvoke)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }
    }
}
