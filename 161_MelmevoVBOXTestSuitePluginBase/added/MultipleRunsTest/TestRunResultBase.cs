using System;
using System.ComponentModel;
using System.Dynamic;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A results-grid row for one test run: the run found between the test's start and end
    /// conditions, with its line results. Fixed columns are the derived class's properties.
    /// </summary>
    public abstract partial class TestRunResultBase : DynamicObject, INotifyPropertyChanged, IDisposable, IGridResultRow
    {
        private readonly Guid id;

        protected TestRunResultBase()
        {
            id = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id => id;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
