namespace Melmevo.DataSource
{
    using Melmevo.Core.Win;
    using Melmevo.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// Provides a container for CAN signals that have been chosen with an associated file
    /// </summary>
    public class SelectedCanDataBase : BasePropertyChanged
    {
        /// <summary>
        /// Private property to store the complete set of signals
        /// </summary>
        private ObservableCollection<CanFullSignal> signals;

        /// <summary>
        /// Private property to store the file for which the signals have the same channel name
        /// </summary>
        private FileInfo theFile;

        /// <summary>
        /// Private property to store the text to search for in the available signals
        /// </summary>
        private string textSearch = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedCanDataBase"/> class.
        /// </summary>
        /// <param name="theFile">The file for which the signals have the same channel name</param>
        /// <param name="signals">The complete collection of CAN signals to use</param>
        public SelectedCanDataBase(FileInfo theFile, List<CanFullSignal> signals)
        {
            // A null file leaves both the file and the signal list null, so the available list
            // stays empty; the commands below are still created in both cases.
            if (theFile != null)
            {
                // Keeps a separate FileInfo for the same path rather than holding the caller's
                // instance.
                this.TheFile = new FileInfo(theFile.FullName);
                // The signals are copied into a new collection, so later changes to the caller's
                // list are not seen here; a null list becomes an empty collection.
                this.Signals = signals == null
                                   ? new ObservableCollection<CanFullSignal>()
                                   : new ObservableCollection<CanFullSignal>(signals);
                // The Signals setter has already run a search, so this second pass gives the same
                // result with the initial empty search text.
                this.SearchAvailableItems();
            }
            else
            {
                this.TheFile = null;
                this.Signals = null;
            }

            // The commands are created after the signals are set, so the searches above never
            // touch them.
            this.ClearSearch = new MelmevoCommand(this.ExecuteClearSearch, this.CanClearSearch);
            this.SelectAvailableItem = new MelmevoCommand(this.ExecuteSelectAvailableItem, this.CanSelectAvailableItem);
        }

        /// <summary>
        /// Gets the collection of signals that are available to choose from
        /// </summary>
        public ObservableCollection<CanFullSignal> AvailableSignals { get; private set; }

        /// <summary>
        /// Gets the clear search command
        /// </summary>
        public ICommand ClearSearch { get; private set; }

        /// <summary>
        /// Gets the select item from available command
        /// </summary>
        public ICommand SelectAvailableItem { get; private set; }

        /// <summary>
        /// Gets or sets the signals that have been chosen
        /// </summary>
        public ObservableCollection<CanFullSignal> Signals
        {
            get
            {
                return this.signals;
            }

            // Replacing the collection rebuilds the available list at once. Adding to or removing
            // from the existing collection does not refilter.
            set
            {
                this.signals = value;
                this.OnPropertyChanged("Signals");
                this.SearchAvailableItems();
            }
        }

        /// <summary>
        /// Gets or sets the string to filter the list of available signals by
        /// </summary>
        public string TextSearch
        {
            get
            {
                return this.textSearch;
            }

            set
            {
                // A repeat of the same text is ignored unless a clear has forced a refresh. The
                // force flag is reset before the search, so it works for only one set.
                if (this.ForceSearchAvailableItems || !string.Equals(value, this.textSearch))
                {
                    this.ForceSearchAvailableItems = false;
                    this.textSearch = value;
                    this.OnPropertyChanged("TextSearch");

                    this.SearchAvailableItems();
                }
            }
        }

        /// <summary>
        /// Gets or sets a file that represents the channels contained within the file.
        /// </summary>
        public FileInfo TheFile
        {
            get
            {
                return this.theFile;
            }

            set
            {
                this.theFile = value;
                this.OnPropertyChanged("TheFile");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the available items are searched again
        /// when the search text is set, even if the text has not changed.
        /// </summary>
        private bool ForceSearchAvailableItems { get; set; }

        /// <summary>
        /// Determines if the clear search command can execute
        /// </summary>
        /// <param name="param">The parameter that is passed along with the command</param>
        /// <returns>True if the command can execute, else false</returns>
        private bool CanClearSearch(object param)
        {
            // Reads the field directly, so the command can run only while some search text is
            // present.
            return !string.IsNullOrEmpty(textSearch);
        }

        /// <summary>
        /// Determines if the select item from available command can execute
        /// </summary>
        /// <param name="param">The parameter that is passed along with the command</param>
        /// <returns>True if the command can execute, else false</returns>
        private bool CanSelectAvailableItem(object param)
        {
            // Always false, so the bound command never reaches its execute handler.
            return false;
        }

        /// <summary>
        /// Executes the clear search command
        /// </summary>
        /// <param name="param">The parameter that is passed along with the command</param>
        private void ExecuteClearSearch(object param)
        {
            // Forces the refresh even when the text is already empty, so clearing always rebuilds
            // the available list.
            this.ForceSearchAvailableItems = true;
            this.TextSearch = string.Empty;
        }

        /// <summary>
        /// Executes the select item from available command
        /// </summary>
        /// <param name="param">The parameter that is passed along with the command</param>
        private void ExecuteSelectAvailableItem(object param)
        {
            // Cannot be reached through the command, because its can-execute check always returns
            // false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Searches the available items to work out which ones match the given text to search for
        /// </summary>
        private void SearchAvailableItems()
        {
            // When there are no signals, the result is a new empty available list, never a null
            // one.
            List<CanFullSignal> newAvailableItems = new List<CanFullSignal>();
            if (this.Signals != null)
            {
                // Both sides are lowercased, so the match ignores case. Empty search text matches
                // every signal, because Contains("") is true.
                string textToSearchFor = textSearch.ToLower();

                // A signal is listed when either its name or its group contains the text. Each
                // signal appears once even if both match, and the original order is kept.
                var searchResults = from i in this.Signals
                                    where ((CanSignal)i).Name.ToLower().Contains(textToSearchFor)
                                          || i.Group.ToLower().Contains(textToSearchFor)
                                    select i;

                foreach (CanFullSignal result in searchResults)
                {
                    newAvailableItems.Add(result);
                }
            }

            // A new collection replaces the old one instead of being changed in place, so the
            // change notification below is what tells bindings to refresh.
            this.AvailableSignals = new ObservableCollection<CanFullSignal>(newAvailableItems);
            this.OnPropertyChanged("AvailableSignals");
        }
    }
}
