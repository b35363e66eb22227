namespace Melmevo.SessionManager
{
    /// <summary>
    /// What the map area asks of a session: the heading its vehicle outline starts at, and a way
    /// to have its positions worked out again (after a smoothing change).
    /// </summary>
    public abstract partial class SessionBase
    {
        /// <summary>The first heading the session's records give (null when none gives one).</summary>
        public double? FirstBestHeading
        {
            get
            {
                foreach (var record in this.GetAllRecords())
                {
                    var heading = this.GetBestHeadingChannelValue(record);
                    if (heading.HasValue)
                    {
                        return heading;
                    }
                }

                return null;
            }
        }

        /// <summary>Drops the positions kept on the session, so the next read works them out again.</summary>
        public void ClearPositionsCache()
        {
            this.PositionsByUtcTime = null;
        }
    }
}
