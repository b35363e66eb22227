using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Runtime.InteropServices;
using Melmevo.WPF.Controls.FolderBrowserDialogInterop;
using System.Windows.Interop;
using System.Windows.Forms;
using System.IO;

namespace Melmevo.WPF.Controls
{
	/// <summary>
	/// Provides a dialog for selecting a folder.
	/// </summary>
	public class FolderBrowserDialog : IDisposable
	{
		#region Static & Constant Fields

		/// <summary>String that is appended to the end of the exception message when attempting to change a locked file dialog property.</summary>
		protected const string IllegalPropertyChangeString = " cannot be changed while dialog is showing";

		#endregion

		#region Fields

		/// <summary>Holder for FileNames property. Cannot expose as property since it must be readonly, but derived classes need to be able manipulate it.</summary>
		protected readonly Collection<string> FileNames;

		private bool addToMruList = true;

		private NativeDialogShowState showState = NativeDialogShowState.Closed;

		private bool? canceled;

		private bool checkFileExists;
		private bool checkPathExists;
		private bool checkReadOnly = false;
		private bool checkValidNames;
		private bool dereferenceLinks;
		private string fileName;
		private string initialDirectory;
		private IFileDialog nativeDialog;
		private NativeFileOpenDialog openDialogCoClass;
		private Window parentWindow;
		private bool restoreDirectory;
		private bool showHiddenItems;
		private bool showPlacesList = true;
		private string title;

		#endregion

		#region Constructors

		/// <summary>
		/// creates a new instance of the FileDailog.
		/// </summary>
		public FolderBrowserDialog()
		{
			this.FileNames = new Collection<string>();
		}

		/// <summary>
		/// Creates a new instance of the FileDialog with Title.
		/// </summary>
		/// <param name="title"></param>
		public FolderBrowserDialog(string title)
		{
			this.FileNames = new Collection<string>();
			this.title = title;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets a value indicating whether the chosen folder should be added to the MRU (most recently used) list.
		/// </summary>
		public bool AddToMruList
		{
			get
			{
				return this.addToMruList;
			}
			set
			{
				this.ThrowIfDialogShowing("AddToMruList cannot be changed while dialog is showing");
				this.addToMruList = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether shortcuts (*.lnk files) should be resolved; if this is set to <c>true</c> you cannot select a real .lnk file (shortcut) but you can select the item linked to by the shortcut.
		/// </summary>
		public bool DereferenceLinks
		{
			get
			{
				return this.dereferenceLinks;
			}
			set
			{
				this.ThrowIfDialogShowing("DereferenceLinks cannot be changed while dialog is showing");
				this.dereferenceLinks = value;
			}
		}

		/// <summary>
		/// gets or sets the file name of the chossen file.
		/// </summary>
		public string FileName
		{
			get
			{
				// With zero results after a cancel, CheckFileNamesAvailable throws first; the
				// behaviour relies on that InvalidOperationException.
				this.CheckFileNamesAvailable();

				// Throw exception if multiple file results
				if (this.FileNames.Count > 1)
				{
					throw new InvalidOperationException("Multiple files selected - the FileNames property should be used instead");
				}

				// Throws ArgumentOutOfRangeException, not InvalidOperationException, when the
				// dialog was never shown and nothing was selected.
				this.fileName = this.FileNames[0];
				return this.FileNames[0];
			}
			set
			{
				this.fileName = value;
			}
		}

		/// <summary>
		/// Gets or sets the select directory the dialog displays when it opens.
		/// </summary>
		public string InitialDirectory
		{
			get
			{
				return this.initialDirectory;
			}
			set
			{
				this.initialDirectory = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether hidden files and directories should be displayed.
		/// </summary>
		public bool ShowHiddenItems
		{
			get
			{
				return this.showHiddenItems;
			}
			set
			{
				this.ThrowIfDialogShowing("ShowHiddenItems cannot be changed while dialog is showing");
				this.showHiddenItems = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the pinned places are shown in the dialog.
		/// </summary>
		public bool ShowPlacesList
		{
			get
			{
				return this.showPlacesList;
			}
			set
			{
				this.ThrowIfDialogShowing("ShowPlacesList cannot be changed while dialog is showing");
				this.showPlacesList = value;
			}
		}

		/// <summary>
		/// Gets or sets the file dialog title.
		/// </summary>
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
				// Title is the only setting pushed to a dialog already on screen; the others throw
				// while it shows.
				if (this.NativeDialogShowing)
				{
					this.nativeDialog.SetTitle(value);
				}
			}
		}

		#endregion

		#region Other Properties

		internal bool AddExtension { get; set; }

		internal bool AllowPropertyEditing { get; set; }

		internal bool CheckFileExists
		{
			get
			{
				return this.checkFileExists;
			}
			set
			{
				this.ThrowIfDialogShowing("CheckFileExists cannot be changed while dialog is showing");
				this.checkFileExists = value;
			}
		}

		internal bool CheckPathExists
		{
			get
			{
				return this.checkPathExists;
			}
			set
			{
				this.ThrowIfDialogShowing("CheckPathExists cannot be changed while dialog is showing");
				this.checkPathExists = value;
			}
		}

		internal bool CheckReadOnly
		{
			get
			{
				return this.checkReadOnly;
			}
			set
			{
				this.ThrowIfDialogShowing("CheckReadOnly cannot be changed while dialog is showing");
				this.checkReadOnly = value;
			}
		}

		/// <summary>
		/// Get or sets a value indicating whether the dialog box accepts only valid win32 file names.
		/// </summary>
		internal bool CheckValidNames
		{
			get
			{
				return this.checkValidNames;
			}
			set
			{
				this.ThrowIfDialogShowing("CheckValidNames cannot be changed while dialog is showing");
				this.checkValidNames = value;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the directory should restore it's current directory, to the selected directory.
		/// </summary>
		internal bool RestoreDirectory
		{
			get
			{
				return this.restoreDirectory;
			}
			set
			{
				this.ThrowIfDialogShowing("RestoreDirectory cannot be changed while dialog is showing");
				this.restoreDirectory = value;
			}
		}

		#endregion

		#region Private Properties

		private bool NativeDialogShowing
		{
			get
			{
				// The dialog has not been shown and closed fully yet
				return this.nativeDialog != null && (this.showState == NativeDialogShowState.Showing || this.showState == NativeDialogShowState.Closing);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs a common dialog box with a owner handle.
		/// </summary>
		/// <param name="owner">The owner window of the folder browser dialog.</param>
		/// <seealso cref="System.Windows.Window"/>
		public bool? ShowDialog(Window owner)
		{
			this.parentWindow = owner;
			return this.ShowDialog();
		}

		/// <summary>
		/// Runs a common dialog box.
		/// </summary>
		public bool? ShowDialog()
		{
			try
			{
				this.InitializeNativeFileDialog();

				// The native dialog is only the open-dialog coclass created just above, so this
				// must follow InitializeNativeFileDialog.
				this.nativeDialog = this.GetNativeFileDialog();

				this.ProcessControls();

				this.ValidateCurrentDialogState();

				this.ApplyNativeSettings(this.nativeDialog);

				// Set the dialog to "showing" state so appropriate methods and properties are accessible
				this.showState = NativeDialogShowState.Showing;

				// The dialog blocks here until the user closes it; the returned HRESULT is the
				// only way cancel is told apart from OK.
				int hr = this.nativeDialog.Show(this.GetHandleFromWindow(this.parentWindow));

				// The dialog is closed now
				this.showState = NativeDialogShowState.Closed;

				// Check if cancelled
				if (ErrorHelper.Matches(hr, Win32ErrorCode.ERROR_CANCELLED))
				{
					this.canceled = true;
					this.FileNames.Clear();
				}
				else
				{
					this.canceled = false;
					this.PopulateWithFileNames(this.FileNames);
				}

				// Null only before any showing; after the native path this is true exactly when
				// the user did not cancel.
				return this.canceled.HasValue && !this.canceled.Value;
			}
			catch
			{
				// Any exception from COM creation, option setup or Show lands here and the Windows
				// Forms folder picker is shown instead, so callers see one result shape from
				// either path.
				var dialog = new System.Windows.Forms.FolderBrowserDialog
				{
					SelectedPath = this.fileName,
					ShowNewFolderButton = true,
					Description = this.Title
				};

				// Shown without an owner window, unlike the native path, which uses parentWindow.
				var result = dialog.ShowDialog() == DialogResult.OK;

				if (result == true)
				{
					canceled = false;
					FileNames.Clear();
					FileNames.Add(dialog.SelectedPath);
				}
				else
				{
					FileNames.Clear();
					canceled = true;
				}

				return result;
			}
			finally
			{
				// Runs on both paths, so the COM object is released even after the fallback;
				// showState is forced closed in case an exception left it as Showing.
				this.CleanUpNativeFileDialog();

				this.showState = NativeDialogShowState.Closed;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Releases the RCW and clears the field, so Dispose after ShowDialog releases nothing
		/// twice.
		/// </summary>
		internal void CleanUpNativeFileDialog()
		{
			if (this.openDialogCoClass != null)
			{
				Marshal.ReleaseComObject(this.openDialogCoClass);
				this.openDialogCoClass = null;
			}
		}

		internal NativeMethods.FOS GetCurrentOptionFlags(IFileDialog dialog)
		{
			dialog.GetOptions(out var retFlags);
			return retFlags;
		}

		internal NativeMethods.FOS GetDerivedOptionFlags(NativeMethods.FOS flags)
		{
			// FOS_PICKFOLDERS turns the open dialog into a folder picker; every other flag is
			// layered on top of it.
			flags |= NativeMethods.FOS.FOS_PICKFOLDERS;
			return flags;
		}

		internal string GetFileNameFromShellItem(IShellItem item)
		{
			// The desktop-absolute parsing name is a full path such as C:\Work\Models, not the
			// friendly display name.
			item.GetDisplayName(NativeMethods.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, out var filename);
			return filename;
		}

		/// <summary>
		/// Gets the native file dialog.
		/// </summary>
		/// <returns>The dialog as an IFileDialog.</returns>
		internal IFileDialog GetNativeFileDialog()
		{
			return this.openDialogCoClass;
		}

		internal IShellItem GetShellItemAt(IShellItemArray array, int i)
		{
			// The COM method takes an unsigned index; callers pass values from 0 to count minus 1,
			// so the cast never sees a negative.
			uint fileIndex = (uint)i;
			array.GetItemAt(fileIndex, out IShellItem retShellItem);
			return retShellItem;
		}

		/// <summary>
		/// Instantiates the native FileDialog. We can then set options prior to the dialog being shown.
		/// </summary>
		internal void InitializeNativeFileDialog()
		{
			// A fresh coclass per showing, because the finally block releases the previous one.
			this.openDialogCoClass = (NativeFileOpenDialog)new FileOpenDialogRCW();
		}

		internal void PopulateWithFileNames(Collection<string> names)
		{
			if (names != null)
			{
				// Valid only after Show returned a non-cancel result; calling it before Show fails
				// in COM.
				this.openDialogCoClass.GetResults(out var openItems);

				// Get number of items returned by dialog
				openItems.GetCount(out uint itemCount);

				// Clear the previous results
				names.Clear();

				// Populate the results into files or folders
				for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
				{
					names.Add(this.GetFileNameFromShellItem(this.GetShellItemAt(openItems, itemIndex)));
				}

				// Keep last filename selected for consumer
				if (itemCount > 0)
				{
					// Mirrors the first result into the fileName field so a later showing starts
					// from the same folder.
					this.FileName = names[0];
				}
			}
		}

		/// <summary>
		/// Ensures the dialog is showing and the user has not canceled. Otherwise, it throws a invalid operation exception.
		/// </summary>
		protected void CheckFileNamesAvailable()
		{
			// Results are read only once the dialog has fully closed; both the native and fallback
			// paths end Closed.
			if (this.showState != NativeDialogShowState.Closed)
			{
				throw new InvalidOperationException("Filename not available - dialog has not closed yet");
			}

			// A null canceled (never shown) passes this check, so FileName then fails on the empty
			// list instead.
			if (this.canceled.GetValueOrDefault())
			{
				throw new InvalidOperationException("Filename not available - dialog was canceled");
			}
		}

		/// <summary>
		/// Raises the file events.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnFileOk(CancelEventArgs e)
		{
		}

		/// <summary>
		/// Raises the file events.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnFileTypeChanged(EventArgs e)
		{
		}

		/// <summary>
		/// Raises the file events.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnFolderChanged(EventArgs e)
		{
		}

		/// <summary>
		/// Raises the file events.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnOpening(EventArgs e)
		{
		}

		/// <summary>
		/// Raises the file events.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
		}

		/// <summary>
		/// Throws an exception if the dialog is showing.
		/// </summary>
		/// <param name="message">Message for exception if dialog is showing</param>
		protected void ThrowIfDialogShowing(string message)
		{
			if (this.NativeDialogShowing)
			{
				throw new NotSupportedException(message);
			}
		}

		/// <summary>
		/// Applies the property value.
		/// </summary>
		/// <param name="dialog">The dialog.</param>
		private void ApplyNativeSettings(IFileDialog dialog)
		{
			if (this.parentWindow == null)
			{
				// With no owner given, a default owner window is looked up so the dialog is modal
				// to the application.
				this.parentWindow = Helpers.GetDefaultOwnerWindow();
			}

			// Apply settings from consumer
			dialog.SetOptions(this.CalculateNativeDialogOptionFlags());

			// Title
			dialog.SetTitle(this.title);

			// Set initial folder using folder's IShellItem or IShellItem
			string defaultDirectory = string.IsNullOrEmpty(this.fileName)
				? this.initialDirectory
				: Path.GetDirectoryName(this.fileName);

			if (defaultDirectory != null)
			{
				// The GUID is the IShellItem interface ID; the declaration has PreserveSig false,
				// so a bad path throws and falls into the classic picker.
				SHCreateItemFromParsingName(defaultDirectory, IntPtr.Zero, new Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), out IShellItem directoryShellItem);

				if (directoryShellItem != null)
				{
					dialog.SetFolder(directoryShellItem);
				}
			}

			if (!string.IsNullOrEmpty(this.fileName))
			{
				// Only the last segment goes into the name box; for C:\A\B that is B.
				string fileNameRemovedPath = Path.GetFileName(this.fileName);
				dialog.SetFileName(fileNameRemovedPath);
			}
		}

		/// <summary>
		/// Calculates the dialog options from the individual properties.
		/// </summary>
		/// <returns>Returns a composite of the individual properties in flags format.</returns>
		private NativeMethods.FOS CalculateNativeDialogOptionFlags()
		{
			// Initiate flags with common flags
			// ForceFileSystem causes the item to be placed in the filesystem
			NativeMethods.FOS flags = NativeMethods.FOS.FOS_FORCEFILESYSTEM | NativeMethods.FOS.FOS_NOTESTFILECREATE;

			// Incorporate per-dialog flags
			flags = this.GetDerivedOptionFlags(flags);

			// Incorporate options from individual flags
			if (this.checkFileExists)
			{
				flags |= NativeMethods.FOS.FOS_FILEMUSTEXIST;
			}

			if (this.checkPathExists)
			{
				flags |= NativeMethods.FOS.FOS_PATHMUSTEXIST;
			}

			// These flags are inverted: a false property adds a suppressing flag, so the defaults
			// add NOVALIDATE, NOREADONLYRETURN and NODEREFERENCELINKS.
			if (!this.checkValidNames)
			{
				flags |= NativeMethods.FOS.FOS_NOVALIDATE;
			}

			if (!this.checkReadOnly)
			{
				flags |= NativeMethods.FOS.FOS_NOREADONLYRETURN;
			}

			// Have user's working directory restored to initial setting
			if (this.restoreDirectory)
			{
				flags |= NativeMethods.FOS.FOS_NOCHANGEDIR;
			}

			if (!this.showPlacesList)
			{
				flags |= NativeMethods.FOS.FOS_HIDEPINNEDPLACES;
			}

			if (!this.addToMruList)
			{
				flags |= NativeMethods.FOS.FOS_DONTADDTORECENT;
			}

			if (this.showHiddenItems)
			{
				flags |= NativeMethods.FOS.FOS_FORCESHOWHIDDEN;
			}

			if (!this.dereferenceLinks)
			{
				flags |= NativeMethods.FOS.FOS_NODEREFERENCELINKS;
			}

			return flags;
		}

		/// <summary>
		/// Returns the window handle.
		/// </summary>
		/// <param name="window">Representing the owning window.</param>
		/// <returns>The window handle of the owning window.</returns>
		private IntPtr GetHandleFromWindow(Window window)
		{
			// A null owner gives a parentless dialog, though ApplyNativeSettings normally fills
			// parentWindow first.
			return window == null ? NativeMethods.NO_PARENT : new WindowInteropHelper(window).Handle;
		}

		/// <summary>
		/// Validates usage of the properties of the dialog and processes insert the necessary calls.
		/// </summary>
		private void ProcessControls()
		{
		}

		/// <summary>
		/// Validates the current dialog state and throws appropriate exceptions.
		/// </summary>
		private void ValidateCurrentDialogState()
		{
		}
		#endregion

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateItemFromParsingName(
            [In][MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [Out][MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)]out IShellItem iShellItem);

        #region IDisposable Support

        private bool disposedValue = false;

		/// <summary>
		/// Releases all resources used by this <see cref="Object"/>.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				// Set before cleanup so a second Dispose call does nothing.
				this.disposedValue = true;
				if (disposing)
				{
                    this.CleanUpNativeFileDialog();
				}
			}
		}

        #endregion
    }
}
