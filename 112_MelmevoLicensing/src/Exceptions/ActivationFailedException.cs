using System;
using System.Runtime.Serialization;
using Melmevo.Licensing.Properties;

namespace Melmevo.Licensing.Exceptions
{
    /// <summary>
    /// The exception we throw when the server fails to activate our key.
    /// </summary>
    [Serializable]
    public class ActivationFailedException : LicensingException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationFailedException"/> class.
        /// </summary>
        public ActivationFailedException()
            : base(Resources.ActivationFailedExceptionMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ActivationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ActivationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationFailedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ActivationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see>
        /// with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains
        /// contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The info parameter is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <PermissionSet>
        /// <IPermission
        ///     class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///     version="1" Write="*" />
        /// <IPermission
        ///     class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///     version="1" Flags="SerializationFormatter, UnmanagedCode" />
        /// </PermissionSet>
        /// <PermissionSet>
        /// <IPermission
        ///     class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///     version="1" Write="*" />
        /// <IPermission
        ///     class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///     version="1" Flags="SerializationFormatter" />
        /// </PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds no fields of its own, so only the base exception state is serialized.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
