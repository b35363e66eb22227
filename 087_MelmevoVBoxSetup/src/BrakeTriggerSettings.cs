using Melmevo.Utilities;
using System.Windows.Threading;
using System;

namespace Melmevo.VBox.Setup
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Class <c>BrakeTriggerSettings</c> holds the settings for the brake trigger
    /// </summary>
    public class BrakeTriggerSettings : BasePropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// The brake trigger identifier
        /// </summary>
        private uint brakeTriggerIdentifier;

        /// <summary>
        /// The brake trigger byte
        /// </summary>
        private byte brakeTriggerByte;

        /// <summary>
        /// The brake trigger bit
        /// </summary>
        private byte brakeTriggerBit;

        /// <summary>
        /// The brake trigger polarity
        /// </summary>
        private bool brakeTriggerPolarity;

        /// <summary>
        /// A value indicating whether the brake trigger identifier is extended.
        /// </summary>
        private bool isExtended;

        /// <summary>
        /// The ui dispatcher
        /// </summary>
        private Dispatcher UiDispatcher;

        #endregion Member Variables

        #region Delegates

        /// <summary>
        /// Delegate used to CheckValue
        /// </summary>
        private delegate void CheckValueDelegate();

        #endregion Delegates

        /// <summary>
        /// Initializes a new instance of the <see cref="BrakeTriggerSettings"/> class.
        /// </summary>
        /// <param name="brakeTriggerIdentifier">The CAN Identifier for the Brake Trigger</param>
        /// <param name="brakeTriggerByte">The byte of the CAN message which is the brake trigger</param>
        /// <param name="brakeTriggerBit">The CAN message bit which is the brake trigger</param>
        /// <param name="brakeTriggerPolarity">A value indicating whether the polarity is flipped</param>
        /// <param name="isExtended">A value indicating whether the brake trigger identifier is extended.</param>
        /// <param name="uiDispatcher">The ui dispatcher from current thread</param>
        internal BrakeTriggerSettings(uint brakeTriggerIdentifier, byte brakeTriggerByte, byte brakeTriggerBit, bool brakeTriggerPolarity, bool isExtended, Dispatcher uiDispatcher)
        {
            // Fields are set directly, so no change notifications are raised during construction.
            this.isExtended = isExtended;
            this.UiDispatcher = uiDispatcher;
            this.brakeTriggerIdentifier = brakeTriggerIdentifier;
            this.brakeTriggerByte = brakeTriggerByte;
            this.brakeTriggerBit = brakeTriggerBit;
            this.brakeTriggerPolarity = brakeTriggerPolarity;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the brake trigger identifier.
        /// </summary>
        /// <value>The brake trigger identifier.</value>
        public uint BrakeTriggerIdentifier
        {
            get
            {
                return this.brakeTriggerIdentifier;
            }
            set
            {
                this.brakeTriggerIdentifier = value;
                this.CheckValue();
                // Any listener, such as the owning view model's brake trigger handler, copies
                // every brake trigger field on this notification, so all fields must be set before
                // it is raised.
                this.RaisePropertyChanged("BrakeTriggerIdentifier");
            }
        }

        /// <summary>
        /// Gets or sets the brake trigger byte.
        /// </summary>
        /// <value>The brake trigger byte.</value>
        public byte BrakeTriggerByte
        {
            get
            {
                return this.brakeTriggerByte;
            }

            set
            {
                this.brakeTriggerByte = value;
                this.RaisePropertyChanged("BrakeTriggerByte");
            }
        }

        /// <summary>
        /// Gets or sets the brake trigger bit.
        /// </summary>
        /// <value>The brake trigger bit.</value>
        public byte BrakeTriggerBit
        {
            get
            {
                return this.brakeTriggerBit;
            }

            set
            {
                this.brakeTriggerBit = value;
                this.RaisePropertyChanged("BrakeTriggerBit");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the brake trigger polarity is inverted
        /// </summary>
        /// <value>The brake trigger polarity.</value>
        public bool BrakeTriggerPolarity
        {
            get
            {
                return this.brakeTriggerPolarity;
            }

            set
            {
                this.brakeTriggerPolarity = value;
                this.RaisePropertyChanged("BrakeTriggerPolarity");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this brake trigger identifier is extended.
        /// </summary>
        /// <value><c>true</c> if this instance is extended; otherwise, <c>false</c>.</value>
        public bool IsExtended
        {
            get
            {
                return this.isExtended;
            }

            set
            {
                // Changing this does not re-check the stored identifier against the new limit.
                this.isExtended = value;
                this.RaisePropertyChanged("IsExtended");
            }
        }

        #region CheckValue

        /// <summary>
        /// Makes sure the brake trigger identifier is no greater than 2047 (0x7FF), or 536,870,911 (0x1FFFFFFF) for extended
        /// </summary>
        private void CheckValue()
        {
            // The limit follows the identifier width: (1 << 11) - 1 = 2047 for standard
            // identifiers and (1 << 29) - 1 = 536,870,911 for extended ones, so the same value can
            // be valid or clamped depending on IsExtended.
            if (this.brakeTriggerIdentifier > (this.isExtended ? ((1 << 29) - 1) : ((1 << 11) - 1)))
            {
                // Assigning through the property rather than the field raises
                // BrakeTriggerIdentifier change notification, so listeners see the clamped value.
                this.BrakeTriggerIdentifier = (uint)(this.isExtended ? ((1 << 29) - 1) : ((1 << 11) - 1));
            }
        }

        #endregion CheckValue

        #endregion Public Properties
    }
}
