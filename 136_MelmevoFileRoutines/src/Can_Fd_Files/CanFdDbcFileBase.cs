namespace Melmevo.FileRoutines.Can_Fd_Files
{
    using System;
    using System.Text.RegularExpressions;
    using Melmevo.DataSource.CanFd.Interfaces;

    /// <summary>
    /// CAN Fd DBC file base class.
    /// </summary>
    public class CanFdDbcFileBase
    {
        /// <summary>
        /// Node object type.
        /// </summary>
        protected const string ObjectTypeNode = "BU_";
        /// <summary>
        /// Messag object type.
        /// </summary>
        protected const string ObjectTypeMessage = "BO_";
        /// <summary>
        /// Signal object type.
        /// </summary>
        protected const string ObjectTypeSignal = "SG_";
        /// <summary>
        /// Environment variable object type.
        /// </summary>
        protected const string ObjectTypeEnvironmentVariable = "EV_";
        /// <summary>
        /// No object type.
        /// </summary>
        protected const string ObjectTypeNone = "";


        /// <summary>
        /// Attribute type integer.
        /// </summary>
        protected const string AttributeTypeInt = "INT";
        /// <summary>
        /// Attribute type hexadecimal.
        /// </summary>
        protected const string AttributeTypeHex = "HEX";
        /// <summary>
        /// Attribute type floating point.
        /// </summary>
        protected const string AttributeTypeFloat = "FLOAT";
        /// <summary>
        /// Attribute type string.
        /// </summary>
        protected const string AttributeTypeString = "STRING";
        /// <summary>
        /// Attribute type enumeration.
        /// </summary>
        protected const string AttributeTypeEnum = "ENUM";

        /// <summary>
        /// Node marker string.
        /// </summary>
        protected const string NodeMarker = "BU_:";
        /// <summary>
        /// Value table marker string.
        /// </summary>
        protected const string ValueTableMarker = "VAL_TABLE_ ";
        /// <summary>
        /// Message marker string.
        /// </summary>
        protected const string MessageMarker = "BO_ ";
        /// <summary>
        /// Signal marker string
        /// </summary>
        protected const string SignalMarker = "SG_ ";
        /// <summary>
        /// Comment marker string.
        /// </summary>
        protected const string CommentMarker = "CM_ ";
        /// <summary>
        /// Signal value type string.
        /// </summary>
        protected const string SignalValueType = "SIG_VALTYPE_";
        /// <summary>
        /// Value description marker string
        /// </summary>
        protected const string ValueDescriptionMarker = "VAL_ ";
        /// <summary>
        /// Environment marker string
        /// </summary>
        protected const string EnvironmentMarker = "EV_ ";
        /// <summary>
        /// Signal multivalue marker string.
        /// </summary>
        protected const string SignalMultiValueMarker = "SG_MUL_VAL_";
        /// <summary>
        /// Attribute value default marker string.
        /// </summary>
        protected const string AttributeDefaultMarker = "BA_DEF_DEF_";
        /// <summary>
        /// Attribute flavour definition marker.
        /// </summary>
        protected const string AttributeDefinitionMarker = "BA_DEF_";
        /// <summary>
        /// Attribute value marker string.
        /// </summary>
        protected const string AttributeValueMarker = "BA_";

        /// <summary>
        /// Can FD file interface.
        /// </summary>
        protected ICanFdFile CanFdFile;

        /// <summary>
        /// File name.
        /// </summary>
        protected string Filename;

        /// <summary>
        /// Gets the maximum C identifier length.
        /// </summary>
        public int MaximumCIdentifierLength => this.EnforceCIdentifierBackwardCompatibility ? 32 : 128;

        /// <summary>
        /// Determine if the identifier passed is C complaint.
        /// </summary>
        /// <param name="text">Text identifier.</param>
        /// <returns>True if C complaint, else false.</returns>
        public bool IsValidCIdentifier(string text)
        {
            // Valid only when cleaning would leave the text unchanged, length limit included.
            return string.Equals(text, this.ValidateCIdentifier(text));
        }

        /// <summary>
        /// Turn the identifier into a C complaint identifier.
        /// </summary>
        /// <param name="text">Text identifier.</param>
        /// <returns>C complaint identifier.</returns>
        public string ValidateCIdentifier(string text)
        {
            var cIdentifierWhiteSpaceRemover = new Regex(@"[\s]");
            text = cIdentifierWhiteSpaceRemover.Replace(text, "_");

            // Only ASCII letters, digits and underscore survive this step.
            var cIdentifierRemover = new Regex(@"([^A-Za-z0-9_]*)");
            text = cIdentifierRemover.Replace(text, string.Empty);

            if (Regex.IsMatch(text, "^[0-9]"))
                text = "_" + text;

            return text.Substring(0, Math.Min(this.MaximumCIdentifierLength, text.Length));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the C identifier is backward compatible.
        /// </summary>
        public bool EnforceCIdentifierBackwardCompatibility { get; set; } = true;
    }
}
