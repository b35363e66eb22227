/*
 * Lists output sample rates: each Manual value's number equals its rate, Auto is 0, and Custom is
 * int.MaxValue.
 */
using System;

namespace Melmevo.SatGen.Core
{
    [Serializable()]
    public enum OutputSampleRates
    {
        Auto = 0,

        Manual1 = 1,

        Manual2 = 2,

        Manual4 = 4,

        Manual5 = 5,

        Manual10 = 10,

        Manual20 = 20,

        Manual25 = 25,

        Manual50 = 50,

        Manual100 = 100,

        Custom = int.MaxValue

    }
}
