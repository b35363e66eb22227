/*
 * Builds the help topic identifier for the current page and the connected module, and tells
 * bindings when it changes. ContentId is computed on each read from Id and VBox. Both dependency
 * properties share one change callback, which raises PropertyChanged for ContentId because the
 * value is not stored anywhere.
 */
using System.Windows.Controls;
using System.Windows;
using Melmevo.VBox.Setup;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for HelpButtonControl.xaml
    /// </summary>
    public partial class HelpButtonControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id",
              typeof(PageId),
              typeof(HelpButtonControl),
              new PropertyMetadata(PageId.General, OnChanged));

        public static readonly DependencyProperty VBoxProperty = DependencyProperty.Register("VBox",
              typeof(MelmevoModule),
              typeof(HelpButtonControl),
              new PropertyMetadata(null, OnChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        public HelpButtonControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// CallerMemberName fills in the caller's property name when none is passed.
        /// </summary>
        internal void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        public string ContentId
        {
            get
            {
                // With no module, the identifier is empty.
                if (VBox == null)
                {
                    return string.Empty;
                }

                string helpPageForId = string.Empty;
                switch (this.Id)
                {
                    case PageId.ADAS:
                        helpPageForId = "VBOXSetupVB3i-ADAS_VB3i";
                        break;

                    case PageId.Advanced:
                        helpPageForId = $"VBOXSetupVB3i-Advanced_VB3i";
                        break;

                    case PageId.CAN:
                        helpPageForId = $"VBOXSetupVB3i-CAN_VB3i";
                        break;

                    case PageId.ChannelConfig:
                        helpPageForId = $"VBOXSetupVB3i-ChannelConfig_VB3i";
                        break;

                    case PageId.DualAntenna:
                        helpPageForId = $"VBOXSetupVB3i-DualAntenna_VB3i";
                        break;

                    case PageId.GPS:
                        helpPageForId = $"VBOXSetupVB3i-GPS_VB3i";
                        break;

                    case PageId.IMU:
                        helpPageForId = $"VBOXSetupVB3i-IMU_VB3i";
                        break;

                    case PageId.Logging:
                        helpPageForId = $"VBOXSetupVB3i-Logging_VB3i";
                        break;

                    // General and any PageId not listed above fall back to the General topic.
                    default:
                        helpPageForId = $"VBOXSetupVB3i-General_VB3i";
                        break;
                }

                // The suffix is "ADAS" for a 3i-ADAS unit. Otherwise it is "D" for dual antenna
                // followed by "R" for RTK, where a null flag counts as false. The version's major
                // number comes last. Example: the GPS page on a dual-antenna RTK unit with major
                // version 2 gives "VBOXSetupVB3i-GPS_VB3iDR_V2". The same page on an ADAS unit
                // gives "VBOXSetupVB3i-GPS_VB3iADAS_V2".
                return string.Format("{0}{1}_V{2}", helpPageForId,
                    VBox.IsVBox3iAdas() == true ? "ADAS" : ((VBox.IsDualAntenna.HasValue && VBox.IsDualAntenna.Value == true ? "D" : "") + (VBox.IsRtk.HasValue && VBox.IsRtk.Value == true ? "R" : "")),
                    ((BaseModule)VBox).Version.Major);
            }
        }

        public PageId Id
        {
            get { return (PageId)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public MelmevoModule VBox
        {
            get { return (MelmevoModule)GetValue(VBoxProperty); }
            set { SetValue(VBoxProperty, value); }
        }

        #endregion

        /// <summary>
        /// Either property changing can change the computed ContentId, so both route here.
        /// </summary>
        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HelpButtonControl ctl)
            {
                ctl.RaisePropertyChanged("ContentId");
            }
        }
    }
}
