/*
 * Holds one speed-break interval: a caption, a speed, and a Guid Id generated once per instance.
 */
using System;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class SpeedBreak
    {
        public SpeedBreak()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; }

        public string Caption { get; set; }

        public double Speed { get; set; }
    }
}
