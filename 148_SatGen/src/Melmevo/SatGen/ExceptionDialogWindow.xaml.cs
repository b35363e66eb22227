namespace Melmevo.SatGen
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Melmevo.SatGen.Properties;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// Interaction logic for ExceptionDialogWindow.xaml.
    /// </summary>
    public class ExceptionDialogWindow : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// The handled property.
        /// </summary>
        public static readonly DependencyProperty HandledProperty = DependencyProperty.Register("Handled", typeof(bool), typeof(DialogWindow), new PropertyMetadata(false));

        // Using a DependencyProperty as the backing store for Message.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ExceptionDialogWindow), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Overview.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OverviewProperty = DependencyProperty.Register("Overview", typeof(string), typeof(ExceptionDialogWindow), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Details.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string), typeof(ExceptionDialogWindow), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for ContinueCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ContinueCommandProperty = DependencyProperty.Register("ContinueCommand", typeof(ICommand), typeof(ExceptionDialogWindow), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for QuitCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty QuitCommandProperty = DependencyProperty.Register("QuitCommand", typeof(ICommand), typeof(ExceptionDialogWindow), new PropertyMetadata(null));

        /// <summary>
        /// The root element of the window.
        /// </summary>
        internal ExceptionDialogWindow ExceptionDialogWindowControl;

        /// <summary>
        /// The button that shows or hides the details.
        /// </summary>
        internal ToggleButton DetailsToggleButton;

        private bool contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDialogWindow"/> class.
        /// </summary>
        /// <param name="exception">The exception to show.</param>
        /// <param name="handled">Whether or not the exception was handled.</param>
        /// <param name="overview">An overview of what happened.</param>
        public ExceptionDialogWindow(Exception exception, bool handled = false, string overview = default)
        {
            this.Handled = handled;
            this.Overview = !handled ? Properties.Resources.MessageBox_UnhandledException : overview ?? string.Empty;
            this.Message = exception.Message;
            this.Details = exception.ToString();
            this.ContinueCommand = new RelayCommand(a => this.OnContinueCommand());
            this.QuitCommand = new RelayCommand(_ => Application.Current.Shutdown());

            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the exception was handled.
        /// </summary>
        public bool Handled
        {
            get => (bool)this.GetValue(HandledProperty);
            set => this.SetValue(HandledProperty, value);
        }

        /// <summary>
        /// Gets or sets the message to display.
        /// </summary>
        public string Message
        {
            get => (string)this.GetValue(MessageProperty);
            set => this.SetValue(MessageProperty, value);
        }

        /// <summary>
        /// Gets or sets an overview of the exception.
        /// </summary>
        public string Overview
        {
            get => (string)this.GetValue(OverviewProperty);
            set => this.SetValue(OverviewProperty, value);
        }

        /// <summary>
        /// Gets or sets the details of the exception.
        /// </summary>
        public string Details
        {
            get => (string)this.GetValue(DetailsProperty);
            set => this.SetValue(DetailsProperty, value);
        }

        /// <summary>
        /// Gets or sets the command to execute when the user continues.
        /// </summary>
        public ICommand ContinueCommand
        {
            get => (ICommand)this.GetValue(ContinueCommandProperty);
            set => this.SetValue(ContinueCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the command to execute when the user wants to quit.
        /// </summary>
        public ICommand QuitCommand
        {
            get => (ICommand)this.GetValue(QuitCommandProperty);
            set => this.SetValue(QuitCommandProperty, value);
        }

        /// <summary>
        /// Loads the layout of the window.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.4.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }

            this.contentLoaded = true;
            Uri resourceLocater = new Uri("/Melmevo.SatGen;component/exceptiondialogwindow.xaml", UriKind.Relative);

            Application.LoadComponent(this, resourceLocater);
        }

        /// <inheritdoc/>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.4.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.ExceptionDialogWindowControl = ((Melmevo.SatGen.ExceptionDialogWindow)(target));
                    return;
                case 2:
                    this.DetailsToggleButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;
            }

            this.contentLoaded = true;
        }

        /// <summary>
        /// Executes when the user clicks continue.
        /// </summary>
        /// <param name="_">Parameter not used.</param>
        private void OnContinueCommand(object _ = default)
        {
            this.Close();
        }
    }
}
