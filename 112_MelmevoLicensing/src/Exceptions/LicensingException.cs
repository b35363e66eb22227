using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Melmevo.Licensing.Exceptions
{
    /// <summary>
    /// An exception that is thrown whenever something has gone wrong with the licensing somehow.
    /// </summary>
    [Serializable]
    public class LicensingException : Exception
    {
        #region Member Variables

        /// <summary>
        /// The license key that triggered this exception.
        /// </summary>
        private string key;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        public LicensingException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LicensingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LicensingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="key">The key.</param>
        public LicensingException(string message, string key)
            : base(message)
        {
            // Only this constructor sets Key; it is null for all other constructors.
            this.key = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LicensingException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the license key that triggered this exception..
        /// </summary>
        public string Key
        {
            // The key is not included in GetObjectData, so it does not survive serialization.
            get { return this.key; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The info parameter is a null reference (Nothing in Visual Basic).</exception>
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="*"/><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter, UnmanagedCode"/></PermissionSet>
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="*"/><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/></PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base Exception state is saved; the key field is not.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
