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
        private bool isSelected;

        protected TestRunResultBase()
        {
            id = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id => id;

        /// <summary>Whether the run is selected (drawn in the graph and map, counted in aggregates).</summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>True for the rows that aggregate the runs (average, accuracy); false for a run.</summary>
        public virtual bool IsAggregateRow => false;

        /// <summary>The value of a column: the property it binds, or a dynamic column.</summary>
        public virtual object GetPropertyValue(GridColumnInfo column)
        {
            var property = GetType().GetProperty(column.BindingPropertyName);
            return property != null ? property.GetValue(this) : GetDynamicPropertyValue(column.BindingPropertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
