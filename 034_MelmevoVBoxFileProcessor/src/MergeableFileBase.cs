/*
 * Common base for input files that a UI can bind to. It raises property-change notifications and
 * reports validation errors per column through IDataErrorInfo. Derived classes supply the channel,
 * time and sample data. Error text is pushed in through SetDisplayValidationError and
 * SetTimeRangeValidationError and read back through the indexer under the names "Display" and
 * "TimeRange". SkipValidation suppresses all of it.
 */
namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using FileRoutines = Melmevo.FileRoutines;

    /// <summary>
    /// Base class for input files
    /// </summary>
    [DataContract]
    [CLSCompliant(false)]
    public abstract class MergeableFileBase : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Empty means no error; any other text is returned for the "Display" column.
        /// </summary>
        protected string displayFieldValidationError = string.Empty;

        // Files have to have unique ID, because identical files can be on the project file list.
        private Guid id = Guid.NewGuid();
        private string timeRangeFieldValidationError = string.Empty;
        /// <summary>
        /// The only serialized field here; the id and validation state start fresh after
        /// deserialization.
        /// </summary>
        [DataMember]
        private string fileName;

        // that is set to true for all dummy files to skip validation
        private bool skipValidation = false;

        public MergeableFileBase(string fileName)
        {
            this.fileName = fileName;
        }

        [OnDeserializing]
        private void OnDeserializingSetId(StreamingContext context)
        {
            // The serializer does not run field initialisers, so each deserialized file gets a new
            // id here, keeping copies of the same file distinct.
            this.id = Guid.NewGuid();
        }

        // Used to invalidate a set of dummy files when a real file is added
        public bool SkipValidation
        {
            get { return this.skipValidation; }

            set
            {
                if (this.skipValidation != value)
                {
                    this.skipValidation = value;
                    // Display and TimeRange are announced too, so bound views re-query their
                    // errors, which the indexer now hides or shows.
                    this.RaisePropertyChanged(() => this.SkipValidation);
                    this.RaisePropertyChanged(() => this.Display);
                    this.RaisePropertyChanged(() => this.TimeRange);
                }
            }
        }

        public string this[string columnName]
        {
            get
            {
                // While validation is skipped, every column reports no error, even if error text
                // is stored.
                if (this.skipValidation)
                {
                    return string.Empty;
                }

                // Return a list of validation errors if names hasn't been provided
                if (string.IsNullOrEmpty(columnName))
                {
                    if (!string.IsNullOrEmpty(this.displayFieldValidationError) || !string.IsNullOrEmpty(this.timeRangeFieldValidationError))
                    {
                        // With no column named, a fixed marker is returned when either field holds
                        // an error, so the object as a whole reads as invalid.
                        return "NonDisplayedError";
                    }
                }
                else
                {
                    if (columnName == "Display")
                    {
                        return this.displayFieldValidationError;
                    }

                    if (columnName == "TimeRange")
                    {
                        return this.timeRangeFieldValidationError;
                    }
                }

                // Column names other than "Display" and "TimeRange" never report errors.
                return string.Empty;
            }
        }

        public string Error
        {
            // Always null; object-level errors are reported only through the indexer with an empty
            // name.
            get { return null; }
        }

        public string FileName
        {
            get { return this.fileName; }
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public abstract string TimeRange { get; }

        public abstract string Display { get; }

        public abstract bool HasData { get; }

        public abstract VBoxChannel AvailableChannels { get; }

        public abstract List<FileRoutines.MelmevoDataFile.File.CanChannel> AvailableCanChannels { get; }

        public abstract TimeSeconds? StartUtcTime { get; }

        public abstract TimeSeconds? EndUtcTime { get; }

        public abstract double LogRateHz { get; }

        public abstract IEnumerable<Sample> Samples { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the name from a member-access lambda: () =&gt; this.Display raises "Display". The
        /// body must be a property or field access.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs((propertyExpression.Body as MemberExpression).Member.Name));
            }
        }

        public void SetDisplayValidationError(string errorMessage)
        {
            // Setting the current message again raises nothing.
            if (this.displayFieldValidationError != errorMessage)
            {
                // If there was an error message then clear it
                if (!string.IsNullOrEmpty(this.displayFieldValidationError))
                {
                    // Replacing one error with another raises two notifications, so a listener
                    // first sees the field with no error and then with the new message.
                    this.displayFieldValidationError = string.Empty;
                    this.RaisePropertyChanged(() => this.Display);
                }

                this.displayFieldValidationError = errorMessage;
                this.RaisePropertyChanged(() => this.Display);
            }
        }

        public void SetTimeRangeValidationError(string errorMessage)
        {
            if (this.timeRangeFieldValidationError != errorMessage)
            {
                // If there was an error message then clear it
                if (!string.IsNullOrEmpty(this.timeRangeFieldValidationError))
                {
                    this.timeRangeFieldValidationError = string.Empty;
                    this.RaisePropertyChanged(() => this.TimeRange);
                }

                this.timeRangeFieldValidationError = errorMessage;
                this.RaisePropertyChanged(() => this.TimeRange);
            }
        }
    }
}
