// Stand-in for QuaneniaSoftware.Editors.Wpf's SingleEditBox: the views place it by name and call no member of it;
// here it is a plain text box.
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Editors
{
    public class SingleEditBox : TextBox
    {
    }
}
