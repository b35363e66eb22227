using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.SatGen
{
    public partial class AlmanacControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Specifies the command that will be executed when the user clicks the Select Almanac file link.
        /// </summary>
        public static readonly DependencyProperty SelectAlmanacCommandProperty =
            DependencyProperty.Register("SelectAlmanacCommand", typeof(ICommand), typeof(AlmanacControl), new PropertyMetadata(null));

        /// <summary>
        /// Specifies the command that will be executed when the user clicks the Re-load Almanac file link.
        /// </summary>
        public static readonly DependencyProperty ReloadAlmanacCommandProperty =
            DependencyProperty.Register("ReloadAlmanacCommand", typeof(ICommand), typeof(AlmanacControl), new PropertyMetadata(null));

        /// <summary>
        /// Specifies the command that will be executed when the user clicks the Open Almanac Folder link.
        /// </summary>
        public static readonly DependencyProperty OpenAlmanacFolderCommandProperty =
            DependencyProperty.Register("OpenAlmanacFolderCommand", typeof(ICommand), typeof(AlmanacControl), new PropertyMetadata(null));

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the command to execute the Browse for Almanac ICommand
        /// </summary>
        public ICommand SelectAlmanacCommand
        {
            // Keep these accessors to GetValue and SetValue only. Bindings and XAML write the
            // dependency property directly and skip this wrapper, so added logic would not always
            // run. Returns null until a command is set, which is the registered default.
            get { return (ICommand)GetValue(SelectAlmanacCommandProperty); }
            set { SetValue(SelectAlmanacCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command to reload the selected almanac.
        /// </summary>
        public ICommand ReloadAlmanacCommand
        {
            get { return (ICommand)GetValue(ReloadAlmanacCommandProperty); }
            set { SetValue(ReloadAlmanacCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command to open the Almanac folder.
        /// </summary>
        public ICommand OpenAlmanacFolderCommand
        {
            get { return (ICommand)GetValue(OpenAlmanacFolderCommandProperty); }
            set { SetValue(OpenAlmanacFolderCommandProperty, value); }
        }
        #endregion

        /// <summary>
        /// Named elements from the markup exist only after InitializeComponent, so touch none of
        /// them before that call.
        /// </summary>
        public AlmanacControl()
        {
            this.InitializeComponent();
        }
    }
}
