using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Day of the week enum.
    /// </summary>
    public enum DaysOfWeek
    {
        /// <summary>
        /// Sunday.
        /// </summary>
        [LocalizableDescription("Sunday", typeof (VBoxMicroResources))]
        Sunday,

        /// <summary>
        /// Monday.
        /// </summary>
        [LocalizableDescription("Monday", typeof (VBoxMicroResources))]
        Monday,

        /// <summary>
        /// Tuesday.
        /// </summary>
        [LocalizableDescription("Tuesday", typeof (VBoxMicroResources))]
        Tuesday,

        /// <summary>
        /// Wednesday.
        /// </summary>
        [LocalizableDescription("Wednesday", typeof (VBoxMicroResources))]
        Wednesday,

        /// <summary>
        /// Thursday.
        /// </summary>
        [LocalizableDescription("Thursday", typeof (VBoxMicroResources))]
        Thursday,

        /// <summary>
        /// Friday.
        /// </summary>
        [LocalizableDescription("Friday", typeof (VBoxMicroResources))]
        Friday,

        /// <summary>
        /// Saturday.
        /// </summary>
        [LocalizableDescription("Saturday", typeof (VBoxMicroResources))]
        Saturday
    }
}
