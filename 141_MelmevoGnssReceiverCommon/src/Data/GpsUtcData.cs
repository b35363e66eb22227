/*
 * Holds one fixed set of UTC parameters that Newtonsoft.Json builds through the marked
 * constructor, matching JSON fields to its parameter names. Every value is read-only once built
 * except UtcWn, whose public setter lets it be replaced later.
 */
using Newtonsoft.Json;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    public class GpsUtcData
    {
        /// <summary>
        /// Not readonly, unlike its neighbours, because the UtcWn setter assigns it.
        /// </summary>
        private uint utcWn;
        private readonly uint tot;
        private readonly double a0;
        private readonly double a1;
        private readonly uint wnLsf;
        private readonly uint dn;
        /// <summary>
        /// Signed, unlike the week, day and time fields, so these two can hold negative values.
        /// </summary>
        private readonly int deltaLs;
        private readonly int deltaLsf;

        /// <summary>
        /// The in modifiers pass read-only references, yet each field still gets its own copy of
        /// the value.
        /// </summary>
        [JsonConstructor]
        public GpsUtcData(in uint utcWn, in uint tot, in double a0, in double a1, in uint wnLsf,
            in uint dn, in int deltaLs, in int deltaLsf)
        {
            this.utcWn = utcWn;
            this.tot = tot;
            this.a0 = a0;
            this.a1 = a1;
            this.wnLsf = wnLsf;
            this.dn = dn;
            this.deltaLs = deltaLs;
            this.deltaLsf = deltaLsf;
        }

        public uint UtcWn
        {
            set
            {
                // No range check: any uint replaces the value given at construction.
                utcWn = value;
            }
            get
            {
                return utcWn;
            }
        }

        public uint Tot
        {
            get
            {
                return tot;
            }
        }

        public double A0
        {
            get
            {
                return a0;
            }
        }

        public double A1
        {
            get
            {
                return a1;
            }
        }

        public uint WnLsf
        {
            get
            {
                return wnLsf;
            }
        }

        public uint Dn
        {
            get
            {
                return dn;
            }
        }

        public int DeltaLs
        {
            get
            {
                return deltaLs;
            }
        }

        public int DeltaLsf
        {
            get
            {
                return deltaLsf;
            }
        }
    }
}
