/*
 * Serializable list of logged channels; the second constructor adds the given channels to the new
 * list in their original order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VBOXTestSuite.Online
{
    [Serializable]
    [DataContract]
    public class OnlineLoggedChannels : List<OnlineLoggedChannel>
    {
        public OnlineLoggedChannels() { }

        public OnlineLoggedChannels(List<OnlineLoggedChannel> channels)
        {
            AddRange(channels);
        }
    }
}
