namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A data grid column that can belong to a named group of columns.
    /// </summary>
    public interface IMelmevoDataGridColumn
    {
        string ColumnGroup { get; set; }
    }
}
