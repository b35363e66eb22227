// Stand-in for the QuaneniaSoftware SyntaxEditor's EditorSnapshotChangingEventArgs: a text change about to be made in an editor.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public class EditorSnapshotChangingEventArgs : EventArgs
    {
    }
}
