namespace Melmevo.WPF.Controls
{
    /// <summary>IStream.Stat flags (Windows STATFLAG).</summary>
    internal enum _STATFLAG
    {
        STATFLAG_DEFAULT = 0,
        STATFLAG_NONAME = 1,
    }

    /// <summary>IStream.Seek origins (Windows STREAM_SEEK).</summary>
    internal enum _STREAM_SEEK
    {
        STREAM_SEEK_SET = 0,
        STREAM_SEEK_CUR = 1,
        STREAM_SEEK_END = 2,
    }
}
