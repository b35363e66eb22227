using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
	/// <summary>
	/// Interaction logic for GroupPanel.xaml
	/// </summary>
	public partial class GroupPanel : UserControl
	{
		/// <summary>
		/// Holds the caption dependency property.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register("Caption", typeof(string), typeof(GroupPanel), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Holds the collapsible dependency property.
		/// </summary>
		public static readonly DependencyProperty CollapsibleProperty =
			DependencyProperty.Register("Collapsible", typeof(bool), typeof(GroupPanel), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Holds the IsCollapsed dependency property.
		/// </summary>
		public static readonly DependencyProperty IsCollapsedProperty =
			DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(GroupPanel), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Holds the caption margin dependency property.
		/// </summary>
		public static readonly DependencyProperty CaptionMarginProperty =
			DependencyProperty.Register("CaptionMargin", typeof(Thickness), typeof(GroupPanel), new FrameworkPropertyMetadata(new Thickness(5)));

		/// <summary>
		/// Holds the panel content dependency property.
		/// </summary>
		public static readonly DependencyProperty PanelContentProperty =
			DependencyProperty.Register("PanelContent", typeof(object), typeof(GroupPanel), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Holds the panel content margin dependency property.
		/// </summary>
		public static readonly DependencyProperty PanelContentMarginProperty =
			DependencyProperty.Register("PanelContentMargin", typeof(Thickness), typeof(GroupPanel), new FrameworkPropertyMetadata(new Thickness(5)));

		/// <summary>
		/// Holds the HideTopBoarder dependency property.
		/// </summary>
		public static readonly DependencyProperty HideTopBorderProperty =
			DependencyProperty.Register("HideTopBorder", typeof(bool), typeof(GroupPanel), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Holds the UnderLineHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty UnderLineHeaderProperty =
            DependencyProperty.Register("UnderLineHeader", typeof(bool), typeof(GroupPanel), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Holds the HideBottomBorder dependency property.
        /// </summary>
        public static readonly DependencyProperty HideBottomBorderProperty =
			DependencyProperty.Register("HideBottomBorder", typeof(bool), typeof(GroupPanel), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Created lazily on first read and then kept, so bindings always see the same command
		/// instance.
		/// </summary>
		private MelmevoCommand toggleCollapsedCommand;

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupPanel"/> class.
		/// </summary>
		public GroupPanel()
		{
			// Loads the XAML by pack URI into this instance rather than through generated
			// InitializeComponent; the path must match the resource name in this assembly.
			ResourceLoaderExtensions.LoadViewFromUri(this, "/Melmevo.WPF.Controls;component/grouppanel/grouppanel.xaml");
		}

		/// <summary>
		/// Gets or sets the caption (group label) of the content.
		/// </summary>
		public string Caption
		{
			get => (string)this.GetValue(CaptionProperty);
			set => this.SetValue(CaptionProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the group box is collapsible.
		/// </summary>
		/// <value><c>True</c> is the group box is collapsible; otherwise, <c>false</c>.</value>
		public bool Collapsible
		{
			get => (bool)this.GetValue(CollapsibleProperty);
			set => this.SetValue(CollapsibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is collapsed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is collapsed; otherwise, <c>false</c>.
		/// </value>
		public bool IsCollapsed
		{
			get => (bool)this.GetValue(IsCollapsedProperty);
			set => this.SetValue(IsCollapsedProperty, value);
		}

		/// <summary>
		/// Gets or sets the caption margin.
		/// </summary>
		public Thickness CaptionMargin
		{
			get => (Thickness)this.GetValue(CaptionMarginProperty);
			set => this.SetValue(CaptionMarginProperty, value);
		}

		/// <summary>
		/// Gets or sets the content of the panel.
		/// </summary>
		public object PanelContent
		{
			get => this.GetValue(PanelContentProperty);
			set => this.SetValue(PanelContentProperty, value);
		}

		/// <summary>
		/// Gets or sets the content margin.
		/// </summary>
		public Thickness PanelContentMargin
		{
			get => (Thickness)this.GetValue(PanelContentMarginProperty);
			set => this.SetValue(PanelContentMarginProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether [hide top border].
		/// </summary>
		/// <value><c>true</c> if [hide top border]; otherwise, <c>false</c>.</value>
		public bool HideTopBorder
		{
			get => (bool)this.GetValue(HideTopBorderProperty);
			set => this.SetValue(HideTopBorderProperty, value);
		}

        /// <summary>
        /// Gets or sets a value indicating whether [Underline Header].
        /// </summary>
        /// <value><c>true</c> if [Underline Header]; otherwise, <c>false</c>.</value>
        public bool UnderLineHeader
        {
            get => (bool)this.GetValue(UnderLineHeaderProperty);
            set => this.SetValue(UnderLineHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide bottom border].
        /// </summary>
        /// <value><c>true</c> if [hide bottom border]; otherwise, <c>false</c>.</value>
        public bool HideBottomBorder
		{
			get => (bool)this.GetValue(HideBottomBorderProperty);
			set => this.SetValue(HideBottomBorderProperty, value);
		}

		/// <summary>
		/// Gets the toggle collapsed command.
		/// </summary>
		/// <value>The toggle collapsed command.</value>
		public MelmevoCommand ToggleCollapsedCommand
		{
			get
			{
				if (this.toggleCollapsedCommand == null)
				{
					this.toggleCollapsedCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnToggleCollapse, this.CanToggleCollapse);
				}

				return this.toggleCollapsedCommand;
			}
		}

		/// <summary>
		/// Always enabled; the Collapsible flag is not checked here, so whether toggling is offered
		/// is up to the XAML.
		/// </summary>
		private bool CanToggleCollapse(object parameter) => true;

		/// <summary>
		/// Flips IsCollapsed, which also notifies any binding to it through the dependency
		/// property.
		/// </summary>
		private void OnToggleCollapse(object parameter) => this.IsCollapsed = !this.IsCollapsed;
	}

	/// <summary>
	/// A group box whose borders, apart from the one named "Header", do not take part in hit testing.
	/// </summary>
	public class HeaderGroupBox : GroupBox
	{
		/// <inheritdoc/>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Searches two levels of the visual tree for borders; any border named other than
			// Header stops taking clicks, so clicks pass through the frame to what lies beneath.
			var borders = this.FindVisualChildren<Border>(2, false);
			foreach (var border in borders)
			{
				if (border.Name != "Header")
				{
					border.IsHitTestVisible = false;
				}
			}
		}
	}
}
