/*
 * Declares MenuButton as a ResourceDictionary whose constructor adds nothing beyond the base
 * constructor.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

public partial class MenuButton : ResourceDictionary
{
    public MenuButton()
        : base()
    {
    }
}
