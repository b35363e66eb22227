/*
 * Shows a message in a window with yes, no and cancel commands; each command stores a
 * MessageResult in Result and then closes the window, so a caller reads Result once the window has
 * closed. The dialog type passed to the constructor decides how the yes and no commands map onto
 * results. Text, type and the three commands are dependency properties, so markup can bind to
 * them.
 */
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public partial class DialogWindow
    {
        #region Static Fields
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(DialogWindow));

        /// <summary>
        /// Defaults to Confirmation, but the constructor always overwrites it with its argument.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            nameof(Type), typeof(DialogType), typeof(DialogWindow),
            new PropertyMetadata(DialogType.Confirmation));

        public static readonly DependencyProperty YesButtonCommandProperty = DependencyProperty.Register(
            nameof(YesButtonCommand), typeof(ICommand), typeof(DialogWindow));

        public static readonly DependencyProperty NoButtonCommandProperty = DependencyProperty.Register(
            nameof(NoButtonCommand), typeof(ICommand), typeof(DialogWindow));

        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register(
            nameof(CancelButtonCommand), typeof(ICommand), typeof(DialogWindow));
        #endregion Static Fields

        #region Constructors
        /// <summary>
        /// The three command lambdas capture the dialogType parameter, not the Type property, so
        /// setting Type after construction does not change how results are mapped.
        /// </summary>
        public DialogWindow(string text, DialogType dialogType)
        {
            this.Text = text;
            this.Type = dialogType;

            this.YesButtonCommand = new RelayCommand((_) =>
            {
                // Confirmation and Question map yes to OK; Information, Alert, Warning, Error and
                // any value outside the enum map to Yes.
                switch (dialogType)
                {
                    case DialogType.Confirmation:
                    case DialogType.Question:
                        this.Result = MessageResult.OK;
                        break;

                    case DialogType.Information:
                    case DialogType.Alert:
                    case DialogType.Warning:
                    case DialogType.Error:
                    default:
                        this.Result = MessageResult.Yes;
                        break;
                }

                this.Close();
            });

            this.NoButtonCommand = new RelayCommand((_) =>
            {
                // Mirrors the yes mapping: Confirmation and Question give Cancel, and every other
                // type gives No.
                switch (dialogType)
                {
                    case DialogType.Confirmation:
                    case DialogType.Question:
                        this.Result = MessageResult.Cancel;
                        break;

                    case DialogType.Information:
                    case DialogType.Alert:
                    case DialogType.Warning:
                    case DialogType.Error:
                    default:
                        this.Result = MessageResult.No;
                        break;
                }

                this.Close();
            });

            this.CancelButtonCommand = new RelayCommand((_) =>
            {
                // Cancel ignores the dialog type and always gives No, so for Confirmation and
                // Question the no and cancel commands store different results, Cancel versus No.
                this.Result = MessageResult.No;
                this.Close();
            });

            // The commands are assigned before the markup is loaded, so they already hold their
            // values when InitializeComponent runs.
            this.InitializeComponent();
        }
        #endregion Constructors

        #region Enums
        public enum DialogType
        {
            Information,
            Confirmation,
            Question,
            Alert,
            Warning,
            Error
        }
        #endregion Enums

        #region Public Properties
        /// <summary>
        /// Holds the default MessageResult value until one of the commands runs; closing the window
        /// any other way leaves it unchanged.
        /// </summary>
        public MessageResult Result { get; private set; }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public DialogType Type
        {
            get { return (DialogType)this.GetValue(TypeProperty); }
            set { this.SetValue(TypeProperty, value); }
        }

        public ICommand YesButtonCommand
        {
            get { return (ICommand)this.GetValue(YesButtonCommandProperty); }
            set { this.SetValue(YesButtonCommandProperty, value); }
        }

        public ICommand NoButtonCommand
        {
            get { return (ICommand)this.GetValue(NoButtonCommandProperty); }
            set { this.SetValue(NoButtonCommandProperty, value); }
        }

        public ICommand CancelButtonCommand
        {
            get { return (ICommand)this.GetValue(CancelButtonCommandProperty); }
            set { this.SetValue(CancelButtonCommandProperty, value); }
        }
        #endregion Public Properties
    }
}
