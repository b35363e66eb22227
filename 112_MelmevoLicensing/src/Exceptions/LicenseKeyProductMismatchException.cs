using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Melmevo.Licensing.Exceptions
{
    /// <summary>
    /// The exception thrown when we're trying to add a license key that triggered us to open
    /// the LicenseActivation Form, but it was for the wrong product.
    /// </summary>
    [Serializable]
    public class LicenseKeyProductMismatchException : LicensingException
    {
        #region Member Variables

        /// <summary>
        /// The product Code that the key is not intended for.
        /// </summary>
        private string forProduct;

        /// <summary>
        /// The product Code that the key is intended for.
        /// </summary>
        private string intendedProduct;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProductMismatchException"/> class.
        /// </summary>
        public LicenseKeyProductMismatchException()
            : base(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProductMismatchException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LicenseKeyProductMismatchException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProductMismatchException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LicenseKeyProductMismatchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProductMismatchException"/> class.
        /// </summary>
        /// <param name="theKey">The key.</param>
        /// <param name="forProduct">For product.</param>
        /// <param name="intendedProduct">The intended product.</param>
        public LicenseKeyProductMismatchException(string theKey, string forProduct, string intendedProduct)
            : base(string.Format(CultureInfo.CurrentCulture, 
                Melmevo.Licensing.Properties.Resources.LicenseKeyProductMismatchExceptionMessage, theKey, forProduct, intendedProduct), theKey)
        {
            // The message format receives the key, forProduct and intendedProduct in that order,
            // and the key is also kept in the base Key property.
            this.forProduct = forProduct;
            this.intendedProduct = intendedProduct;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProductMismatchException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LicenseKeyProductMismatchException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the product Code that the key is not intended for.
        /// </summary>
        public string ForProduct
        {
            // This is null unless the three-string constructor was used, and also after
            // deserialization.
            get { return this.forProduct; }
        }

        /// <summary>
        /// Gets the product Code that the key is intended for.
        /// </summary>
        public string IntendedProduct
        {
            get { return this.intendedProduct; }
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
            // forProduct and intendedProduct are not written, so they are lost after
            // deserialization.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
