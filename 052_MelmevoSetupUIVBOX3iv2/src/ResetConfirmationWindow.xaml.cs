/*
 * Confirmation dialog that shows a bindable reset message and records which button closed it. Yes
 * or No sets Result and closes the window; closing it any other way leaves Result at None, so
 * callers read Result after the window has closed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ResetConfirmationWindow.xaml
    /// </summary>
    public partial class ResetConfirmationWindow : Window, INotifyPropertyChanged
    {
        private string resetMessage;

        public ResetConfirmationWindow()
        {
            this.InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ResetMessage 
        {
            get => this.resetMessage;
            // The setter raises PropertyChanged even when the value is unchanged, so the bound
            // text always refreshes.
            set
            {
                this.resetMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public DialogResult Result { get; private set; } = System.Windows.Forms.DialogResult.None;

        private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Result = System.Windows.Forms.DialogResult.Yes;
            this.Close();
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Result = System.Windows.Forms.DialogResult.No;
            this.Close();
        }
    }
}
