namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A data column offered to the expression builder: the key used in expressions and the
    /// caption shown.
    /// </summary>
    public class ExpressionDataColumn
    {
        public ExpressionDataColumn(string key, string caption)
        {
            Key = key;
            Caption = caption;
        }

        public string Key { get; }

        public string Caption { get; }
    }
}
