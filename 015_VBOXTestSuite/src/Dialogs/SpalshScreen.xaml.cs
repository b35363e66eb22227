using System.Windows;

namespace VBOXTestSuite.Dialogs;

/// <summary>
/// Interaction logic for SpalshScreen.xaml
/// </summary>
public partial class SpalshScreen : Window
{
    private const string CopyRightText = "© 2015-{0} MELMEVO. All rights reserved.";

    public SpalshScreen()
    {
        InitializeComponent();
        // The end year comes from UTC, so around the turn of the year it can differ from the local
        // year.
        txtCopyRight.Text = string.Format(CopyRightText, System.DateTime.UtcNow.Year);
    }
}
