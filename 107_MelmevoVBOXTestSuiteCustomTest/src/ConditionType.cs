using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.CustomTest.Properties;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// The Condition Type.
    /// </summary>
    [DataContract]
    public enum ConditionType
    {
        /// <summary>
        /// The Equal To.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.EqualTo), typeof(Resources))]
        EqualTo = 0,

        /// <summary>
        /// The Not Equal To.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.NotEqualTo), typeof(Resources))]
        NotEqualTo = 1,

        /// <summary>
        /// The Greater Than.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.GreaterThan), typeof(Resources))]
        GreaterThan = 2,

        /// <summary>
        /// The Lesser Than.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.LesserThan), typeof(Resources))]
        LesserThan = 3,

        /// <summary>
        /// The Greater Than Or Equal To.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.GreaterThanOrEqualTo), typeof(Resources))]
        GreaterThanOrEqualTo = 4,

        /// <summary>
        /// The Lesser Than Or Equal To.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.LesserThanOrEqualTo), typeof(Resources))]
        LesserThanOrEqualTo = 5,

        /// <summary>
        /// The Increasing.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.Increasing), typeof(Resources))]
        Increasing = 6,

        /// <summary>
        /// The Decreasing.
        /// </summary>
        [EnumMember]
        [LocalizableDescription(nameof(Resources.Decreasing), typeof(Resources))]
        Decreasing = 7
    }
}
