/*
 * Declares an internal contract whose implementers return property values as a list of strings.
 */
using System.Collections.Generic;

namespace Melmevo.Comms.Serial.WMI
{
    internal interface IWMI
    {
        IList<string> GetPropertyValues();
    }
}
