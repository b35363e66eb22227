namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Class to contain the IMU orientation user control.
  /// </summary>
  public partial class ImuOrientationControl : UserControl
  {
    /// <summary>
    /// Identifies the <see cref="IsVb3iSD"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsVb3iSDProperty = DependencyProperty.Register(
      "IsVb3iSD",
      typeof(bool),
      typeof(ImuOrientationControl),
      new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsF9"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsF9Property = DependencyProperty.Register(
      "IsF9",
      typeof(bool),
      typeof(ImuOrientationControl),
      new PropertyMetadata(false));

    /// <summary>
    /// Initializes a new instance of the <see cref="ImuOrientationControl"/> class.
    /// </summary>
    public ImuOrientationControl()
    {
      // Loads the XAML; both flags start false from their metadata until a binding or caller sets
      // them.
      this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets a value indicating whether this is a VB3iSD.
    /// </summary>
    public bool IsVb3iSD
    {
      get
      {
        // Reads through the dependency property so bindings, styles and defaults all apply; the
        // unboxing cast holds because the type is registered as bool.
        return (bool)this.GetValue(IsVb3iSDProperty);
      }

      set
      {
        // Writes through SetValue rather than a field so that bound and styled values stay in
        // sync.
        this.SetValue(IsVb3iSDProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this is a VB3iSD with an F9 GPS attached.
    /// </summary>
    public bool IsF9
    {
      get
      {
        // Reads through the dependency property, so bindings and the false default apply here too.
        return (bool)this.GetValue(IsF9Property);
      }

      set
      {
        // Writes through SetValue so a binding on this property sees the change.
        this.SetValue(IsF9Property, value);
      }
    }
  }
}
