using Melmevo.FileRoutines.VbbFileEnums;
using System;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to encapsulate routines to load and save data from .dvbbin files.
    /// </summary>
    namespace MelmevoDataFile
    {
        /// <summary>
        /// Class to encapsulate a .vbb file.
        /// </summary>
        public partial class VbbFile
        {
            /// <summary>
            /// This attribute can be applied to fields in the VbbFileEnums enumeration so that metadata
            /// can be associated with the record and used in the UI.
            /// </summary>
            [AttributeUsage(AttributeTargets.Field)]
            public class RecordIdAttribute : Attribute
            {
                /// <summary>
                /// The constructor
                /// </summary>
                /// <param name="canModify"></param>
                /// <param name="groups"></param>
                /// <param name="description"></param>
                public RecordIdAttribute(ModifibleSettings canModify, UIChannelGroup[] groups = null, string description = "", int internalSerialNumber = 0)
                {
                    CanModify = canModify;

                    Groups = groups;
                    // A null description is stored as an empty string, so Description is never
                    // null.
                    Description = string.IsNullOrEmpty(description) ? "" : description;

                    // A serial number of 0 means none was given and is stored as null, so 0 itself
                    // cannot be recorded as a serial number.
                    if (internalSerialNumber == 0) InternalSerialNumber = null; else InternalSerialNumber = internalSerialNumber;

                    CanModify = canModify;
                }
                /// <summary>
                /// The controllable settings for the Record
                /// </summary>
                public readonly ModifibleSettings CanModify;

                /// <summary>
                /// The description that be associated with the record.
                /// </summary>
                public string Description
                {
                    get;
                    private set;
                }

                /// <summary>
                /// Any channel groups that can be associated with the record.
                /// </summary>
                public readonly UIChannelGroup[] Groups;

                /// <summary>
                /// The serial number for this record encoded as a four byte integer.
                /// </summary>
                public readonly int? InternalSerialNumber;
            }
        }
    }
}
