namespace VTSWifiDataCollector
{
    /// <summary>The report each result is written as: the CSV report (CsvFileWriter) or the Shift-JIS TSV report (TsvFileWriter).</summary>
    public enum OutputFileType
    {
        Csv,
        Tsv
    }
}
