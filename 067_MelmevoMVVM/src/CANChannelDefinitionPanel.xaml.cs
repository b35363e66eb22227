/*
 * A user control for editing a CAN channel's bit layout. The edited module is passed in as an
 * untyped object, and a flag controls whether 64-bit values may be chosen. IsOk checks that the
 * text in three numeric spinners still matches the start bit, data length and DLC held by ByteBox.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;

namespace Melmevo.MVVM
{
	/// <summary>
	/// Interaction logic for CANChannelDefinitionPanel.xaml
	/// </summary>
	public partial class CANChannelDefinitionPanel : UserControl
	{
		public CANChannelDefinitionPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The Edited Can module
		/// </summary>
		public static readonly DependencyProperty EditedModuleProperty = DependencyProperty.Register("EditedModule", typeof(object), typeof(CANChannelDefinitionPanel), new FrameworkPropertyMetadata(null));

		[Description("The edited CAN module or any object with Channels property")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object EditedModule
		{
			get { return (object)GetValue(EditedModuleProperty); }
			set { SetValue(EditedModuleProperty, value); }
		}

		/// <summary>
		/// 64 Bit is not supported on some CAN modules, but supported by others.
		/// This properties allows it to be optionally disabled.
		/// </summary>
		public static readonly DependencyProperty Supports64BitProperty = DependencyProperty.Register("Supports64Bit", typeof(bool), typeof(CANChannelDefinitionPanel), new PropertyMetadata(true));
		[Description("The edited CAN module or any object with Channels property")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Supports64Bit
		{
			// The default is true, so 64-bit stays available unless a caller sets this to false.
			get { return (bool)GetValue(Supports64BitProperty); }
			set { SetValue(Supports64BitProperty, value); }
		}

		/// <summary>
		/// The check compares text, not numbers. For example, a StartBit of 8 with the spinner
		/// showing "08" fails and returns false. A spinner whose TextBox is null supplies null,
		/// which never matches the formatted value, so the result is also false.
		/// </summary>
		internal bool IsOk()
		{
			if(string.Equals(ByteBox.StartBit.ToString(), this.startBitNumericSpinner.TextBox?.Text) && string.Equals(ByteBox.DataLength.ToString(), this.DataLengthNumericSpinner.TextBox?.Text) && string.Equals(ByteBox.DLC.ToString(), this.DlcNumericSpinner.TextBox?.Text))
			{
				return true;
			}
			return false;
		}
	}
}
