using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Extension methods for <see cref="UnitInformation"/>
    /// </summary>
    public static class UnitInformationExtension
    {
        #region Methods

        /// <summary>
        /// Determines whether the unit is a Vb3i S
        /// </summary>
        /// <param name="unitInfo">Unit information</param>
        /// <returns>null, indeterminate, if unit type is null else boolean</returns>
        public static bool? IsVb3iS(this UnitInformation unitInfo)
        {
            // The result has three states: null when the unit or its type is unknown, false when
            // the module has no subtypes, otherwise the name match.
            if (unitInfo != null && unitInfo.UnitType != null)
            {
                // The cast and fallback to zero only run once UnitType is known to be non-null, so
                // the zero is never used here.
                var moduleDefinition = Modules.List.FirstOrDefault(c => c.UnitType == (int)(unitInfo.UnitType ?? 0));
                // A missing subtype gives a null description, which compares unequal to "vb3i s",
                // so it yields false. The match ignores case.
                return moduleDefinition?.SubTypes != null
                    ? string.Compare(moduleDefinition.SubTypes.Find(c => c.Value == unitInfo.SubType)?.Description, "vb3i s", true) == 0
                    : new bool?(false);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the unit type description
        /// </summary>
        /// <param name="unitInfo">Unit information</param>
        /// <param name="vboxtype">Default VBox type</param>
        /// <returns>Type description</returns>
        public static string GetUnitCaption(this UnitInformation unitInfo, VBoxType vboxtype)
        {
            // A non-empty variant name wins. Otherwise the module description is used, and the
            // enum name of vboxtype when there is no unit type or no description.
            return !string.IsNullOrEmpty(unitInfo.Vb3isVariant)
                ? unitInfo.Vb3isVariant
                : (unitInfo.UnitType.HasValue ? Modules.GetDescription(unitInfo.UnitType.Value, (byte?)unitInfo.SubType) : null) ?? vboxtype.ToString();
        }

        #endregion Methods
    }
}
