using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Melmevo.Core;
using Melmevo.TestConditions.Mining;

namespace Melmevo.VBOXTestSuite.TxPHTest.TyreInfo
{
    /// <summary>
    /// The library of haul truck tyres that a TxPH session picks its tyres from (brand, size, rated
    /// TKPH): read from and written to a file shared by the sessions, and changed through the tyre
    /// dialog (a new tyre, a copy of the selected one, an edit of it) or by removing the selected
    /// tyre. Each change is saved and reported to the owner (the session data, whose change id
    /// then changes).
    /// </summary>
    public class TyreLibrary
    {
        /// <summary>The library file, in the mining folder of the test suite's common data (where the TxPH calculations write their files).</summary>
        internal static string LibraryFile { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOXTestSuite", "Mining", "Tyre Library.json");

        private readonly Action libraryChanged;
        private MelmevoCommand newTyre;

        public TyreLibrary(Action libraryChanged)
        {
            this.libraryChanged = libraryChanged;
            AvailableTyres = Load(LibraryFile);
        }

        /// <summary>The tyres of the library, in the order they were added.</summary>
        public List<Tyre> AvailableTyres { get; }

        /// <summary>The tyre that copy, edit and remove work on.</summary>
        public Tyre SelectedTyre { get; set; }

        /// <summary>Adds a tyre entered in the tyre dialog.</summary>
        public MelmevoCommand NewTyre
        {
            get
            {
                if (newTyre == null)
                {
                    newTyre = new Melmevo.Core.Win.MelmevoCommand(parameter => AddThroughDialog(new Tyre(true)));
                }

                return newTyre;
            }
        }

        /// <summary>Adds a copy of the selected tyre as changed in the tyre dialog.</summary>
        public void ExecuteCopyTyre(object parameter)
        {
            if (SelectedTyre != null)
            {
                AddThroughDialog(new Tyre(SelectedTyre));
            }
        }

        /// <summary>
        /// Edits the selected tyre in the tyre dialog (on a working copy, taken back when the
        /// dialog is accepted). A tyre that the session has selected changes the session's
        /// results as well as the library; the change is reported either way.
        /// </summary>
        public void ExecuteEditTyre(bool isSelectedInSession)
        {
            if (SelectedTyre == null)
            {
                return;
            }

            string label = SelectedTyre.CustomLabel;
            var working = new Tyre(SelectedTyre);
            if (ShowDialog(new TyreModel(working, false)))
            {
                SelectedTyre.Copy(working);
                if (working.CustomLabel != label)
                {
                    SelectedTyre.CustomLabel = working.CustomLabel;
                }

                Changed();
            }
        }

        /// <summary>Removes the selected tyre from the library.</summary>
        public void ExecuteRemoveTyre(object parameter)
        {
            if (SelectedTyre != null && AvailableTyres.Remove(SelectedTyre))
            {
                SelectedTyre = null;
                Changed();
            }
        }

        private void AddThroughDialog(Tyre tyre)
        {
            if (ShowDialog(new TyreModel(tyre, true)))
            {
                AvailableTyres.Add(tyre);
                SelectedTyre = tyre;
                Changed();
            }
        }

        private static bool ShowDialog(TyreModel model)
        {
            var dialog = new TyreDialog(model) { Owner = Application.Current?.MainWindow };
            return dialog.ShowDialog() == true;
        }

        private void Changed()
        {
            Save();
            libraryChanged?.Invoke();
        }

        private static List<Tyre> Load(string file)
        {
            if (!File.Exists(file))
            {
                return new List<Tyre>();
            }

            return JsonConvert.DeserializeObject<List<Tyre>>(File.ReadAllText(file))?.Where(t => t != null).ToList() ?? new List<Tyre>();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LibraryFile));
            File.WriteAllText(LibraryFile, JsonConvert.SerializeObject(AvailableTyres, Formatting.Indented));
        }
    }
}
