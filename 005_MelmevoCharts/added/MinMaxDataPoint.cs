namespace Melmevo.Charts
{
    /// <summary>
    /// One subsample of a series: its X, the average Y of its good samples, their lowest and
    /// highest Y, and where it has gaps. A point made from X alone has no Y and is not valid.
    /// </summary>
    internal struct MinMaxDataPoint : IDataPoint
    {
        public MinMaxDataPoint(double x)
            : this(x, double.NaN, double.NaN, double.NaN, null)
        {
        }

        public MinMaxDataPoint(double x, double y, double minY, double maxY, MissingDataInfo missingDataInfo)
        {
            X = x;
            Y = y;
            MinY = minY;
            MaxY = maxY;
            MissingDataInfo = missingDataInfo;
        }

        public double X { get; }

        public double Y { get; }

        public double MinY { get; }

        public double MaxY { get; }

        public MissingDataInfo MissingDataInfo { get; }

        public bool IsValid => !double.IsNaN(Y);
    }
}
