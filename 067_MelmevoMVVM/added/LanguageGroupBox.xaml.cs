using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The language group of a module view's general page (plainest form: the view is not in the tree).
    /// </summary>
    public partial class LanguageGroupBox : UserControl
    {
        public LanguageGroupBox()
        {
            InitializeComponent();
        }
    }
}
