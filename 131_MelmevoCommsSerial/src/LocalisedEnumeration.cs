using System;
using Melmevo.Comms.Serial.Properties;
using Melmevo.Core;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// This class extends the <see cref="GlobalisedEnumConverter"/> and is used to convert enumerations to an American
    /// English or default localised enumeration declaration.
    /// </summary>
    public class LocalisedEnumeration : GlobalisedEnumConverter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalisedEnumeration"/> class.
        /// </summary>
        /// <param name="type">Type of the enumeration.</param>
        public LocalisedEnumeration(Type type)
            : base(type, Resources.ResourceManager)
        {
        }

        #endregion
    }
}
