/*
 * A partial edit control whose constructor only loads its markup-defined content.
 */
namespace VDMSTouchCTS
{
    using Melmevo.MVVM;

    public partial class CentrelineView : GenericEditControl
    {
        public CentrelineView()
        {
            this.InitializeComponent();
        }
    }
}
