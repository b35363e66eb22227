/*
 * A user control that exposes a selected CAN database and a signal chosen from it as dependency
 * properties, so XAML can bind to both. An item-selection handler copies the newly selected item
 * into SelectedSignal, and a clear button empties the database's signal list in place. Both
 * properties default to null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;

namespace Melmevo.MVVM
{
	/// <summary>
	/// Interaction logic for CANChannelDatabasePanel.xaml
	/// </summary>
	public partial class CANChannelDatabasePanel : UserControl
	{
		public CANChannelDatabasePanel()
		{
			InitializeComponent();
		}

		#region Properties
		/// <summary>
		/// The selected CAN database
		/// </summary>
		public static readonly DependencyProperty SelectedCanDataBaseProperty = DependencyProperty.Register("SelectedCanDataBase", typeof(SelectedCanDataBase), typeof(CANChannelDatabasePanel), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// The designer sees and serializes the database reference, unlike SelectedSignal, which is
		/// hidden from serialization.
		/// </summary>
		[Description("The selected CAN database")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public SelectedCanDataBase SelectedCanDataBase
		{
			get { return (SelectedCanDataBase)GetValue(SelectedCanDataBaseProperty); }
			set { SetValue(SelectedCanDataBaseProperty, value); }
		}

		// SelectedSignal 
		public static readonly DependencyProperty SelectedSignalProperty =
			DependencyProperty.Register("SelectedSignal", typeof(CanFullSignal), typeof(CANChannelDatabasePanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSelectedSignalPropertyChanged));

		[Description("CAN signal initially selected in the module")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CanFullSignal SelectedSignal
		{
			get { return (CanFullSignal)GetValue(SelectedSignalProperty); }
			set { SetValue(SelectedSignalProperty, value); }
		}

		private static void OnSelectedSignalPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
		}
		#endregion

		private void OnClearDatabaseButtonClick(object sender, RoutedEventArgs e)
		{
			// The database and its Signals list may each be null, so the clear is skipped in
			// either case. Clear empties the existing collection, so the database keeps the same
			// list instance.
			if(SelectedCanDataBase != null && SelectedCanDataBase.Signals != null)
				SelectedCanDataBase.Signals.Clear();
		}

		private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// If the new item is not a CanFullSignal, or nothing is selected, the as-cast yields
			// null and SelectedSignal is cleared.
			SelectedSignal = e.NewValue as CanFullSignal;
		}
	}
}
