namespace Melmevo.DataSource
{
    public partial interface ICanSignal
    {
        /// <summary>The units of the decoded value.</summary>
        string Units { get; set; }

        /// <summary>The decoded value is raw x Scale + Offset.</summary>
        double Scale { get; set; }

        double Offset { get; set; }

        /// <summary>True when the signal's definition is kept encrypted (it is not shown).</summary>
        bool IsEncrypted { get; set; }
    }
}
