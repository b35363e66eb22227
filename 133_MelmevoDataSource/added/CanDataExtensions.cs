namespace Melmevo.DataSource
{
    public static class CanDataExtensions
    {
        /// <summary>
        /// A copy of the value (CanData is a value type, so the copy is independent).
        /// </summary>
        public static CanData Clone(this CanData data) => data;
    }
}
