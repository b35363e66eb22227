/*
 * Declares NumericSpinner as a global-namespace ResourceDictionary; its constructor only runs the
 * base constructor and adds no state.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

public partial class NumericSpinner : ResourceDictionary
{
    public NumericSpinner()
        : base()
    {
    }
}
