using System;
using System.Runtime.Serialization;

namespace Melmevo.Licensing.Exceptions
{
    /// <summary>
    /// The exception we throw when we can't add a new license key to the local database
    /// </summary>
    [Serializable]
    public class LicenseAlreadyExistsException : LicensingException
    {
        #region Member Variables

        /// <summary>
        /// The license data already present in the data recovered
        /// </summary>
        private LicenseData existingLicenseData;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlreadyExistsException"/> class.
        /// </summary>
        public LicenseAlreadyExistsException()
            : base(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LicenseAlreadyExistsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LicenseAlreadyExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="existingLicenseData">an existing license, used for rewinding.</param>
        public LicenseAlreadyExistsException(LicenseData existingLicenseData)
            : base(Properties.Resources.LicenseAlreadyExistsExceptionMessage)
        {
            // The clashing licence is kept so that callers can inspect it.
            this.existingLicenseData = existingLicenseData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LicenseAlreadyExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the existing license data that this license key "clashes" with
        /// </summary>
        public LicenseData ExistingLicenseData
        {
            get { return this.existingLicenseData; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> 
        /// with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the 
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> 
        /// that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The info parameter is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <PermissionSet><IPermission 
        ///     class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="*" />
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter, UnmanagedCode" /></PermissionSet>
        /// <PermissionSet><IPermission
        ///     class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="*" />
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" /></PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // existingLicenseData is not written here, so after serialization the deserialized
            // exception has ExistingLicenseData set to null.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
