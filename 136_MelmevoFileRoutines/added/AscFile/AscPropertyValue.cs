using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile.AscFile
{
    /// <summary>
    /// The values of one logged property, read from its definition.
    /// </summary>
    public class AscPropertyValue
    {
        public AscPropertyValue(AscPropertyDefinition propertyDefinition)
        {
            this.PropertyDefinition = propertyDefinition;
        }

        public AscPropertyDefinition PropertyDefinition { get; }

        public IEnumerable<(double time, double value)> TimeValues => this.PropertyDefinition.TimeValues;
    }
}
