using System;
using Melmevo.Core;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Converts an enumerated type into a Localised type
    /// </summary>
    [Obsolete("This class is no longer used.  Enums requiring translation should use the Melmevo.WPF.Utilities.LocalizableDescription attribute", true)]
    internal class LocalisedEnumeration : GlobalisedEnumConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalisedEnumeration"/> class.
        /// </summary>
        /// <param name="type">The type of the object that is to be converted.</param>
        public LocalisedEnumeration(Type type)
            : base(type, Properties.Resources.ResourceManager)
        {
        }
    }
}
