using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    // Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    //
    // Step 1a) Using this custom control in a XAML file that exists in the current project.
    // Add this XmlNamespace attribute to the root element of the markup file where it is 
    // to be used:
    //
    //     xmlns:MyNamespace="clr-namespace:Melmevo.WPF.Controls"
    //
    //
    // Step 1b) Using this custom control in a XAML file that exists in a different project.
    // Add this XmlNamespace attribute to the root element of the markup file where it is 
    // to be used:
    //
    //     xmlns:MyNamespace="clr-namespace:Melmevo.WPF.Controls;assembly=Melmevo.WPF.Controls"
    //
    // You will also need to add a project reference from the project where the XAML file lives
    // to this project and Rebuild to avoid compilation errors:
    //
    //     Right click on the target project in the Solution Explorer and
    //     "Add Reference"->"Projects"->[Browse to and select this project]
    //
    //
    // Step 2)
    // Go ahead and use your control in the XAML file.
    //
    //     <MyNamespace:LinkButton/>
    //
    public class LinkButton : Button
    {
        /// <summary>
        /// The default style key is pointed at this type so that WPF looks up a theme style for
        /// LinkButton, not the Button style. Without a matching style, the control renders with no
        /// template.
        /// </summary>
        static LinkButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinkButton),
                new FrameworkPropertyMetadata(typeof(LinkButton)));
        }
    }
}
