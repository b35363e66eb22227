/*
 * Carries a file name fixed at construction plus two settable flags for skipping the first or last
 * column; both flags start false.
 */
namespace Melmevo.WPF.Controls
{
    public class MelmevoDataGridExportParameter
    {
        private readonly string fileName;

        public MelmevoDataGridExportParameter(string fileName)
        {
            this.fileName = fileName;
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public bool IgnoreFirstColumn { get; set; }

        public bool IgnoreLastColumn { get; set; }
    }
}
