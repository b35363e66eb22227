using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The box a vehicle's identification number (or its mask) is typed into on the GalviVan set-up
    /// pages (014, 125); the pages name it and bind it, nothing more.
    /// </summary>
    public class VinEditBox : TextBox
    {
    }
}
