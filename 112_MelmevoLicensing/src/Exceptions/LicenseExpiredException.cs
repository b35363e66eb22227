using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Melmevo.Licensing.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a license key has expired.
    /// </summary>
    [Serializable]
    public class LicenseExpiredException : LicensingException
    {
        #region Member Variables

        /// <summary>
        /// The Offending License Data.
        /// </summary>
        private LicenseData licensedata;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
        /// </summary>
        public LicenseExpiredException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LicenseExpiredException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LicenseExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
        /// </summary>
        /// <param name="licenseData">The license data.</param>
        public LicenseExpiredException(LicenseData licenseData)
            : base(string.Format(CultureInfo.CurrentCulture, 
                Melmevo.Licensing.Properties.Resources.LicenseExpiredExceptionMessage, 
                licenseData.ProductId, licenseData.ExpiryDate.Value.ToString("dd MMM yyyy", CultureInfo.CurrentCulture)))
        {
            // The message requires licenseData and its ExpiryDate to be set, and uses the "dd MMM
            // yyyy" format in the current culture. A null argument throws before the base
            // constructor runs.
            this.licensedata = licenseData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LicenseExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the license data which triggered this exception.
        /// </summary>
        /// <value>The license data.</value>
        public LicenseData LicenseData
        {
            // This is set only by the LicenseData constructor; it is null after the other
            // constructors and after deserialization.
            get
            {
                return this.licensedata;
            }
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
        /// <PermissionSet>
        /// <IPermission 
        ///     class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="*" />
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0,
        /// Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" /></PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // licensedata is not serialized, so LicenseData becomes null when the exception
            // crosses a serialization boundary.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
