/*
 * Describes one OBD request: the transmitted payload bytes, the ECU, the request period and where
 * a value sits in the reply and how it is scaled and formatted. Property setters clamp values and
 * keep the RX start bit, bit length and payload length consistent with each other. Every
 * PropertyChanged triggers ComputeBytes, which rebuilds RxBytes, RxByteEnableMask and
 * RxByteVisibilityMask, the per-row byte patterns and masks describing the expected reply frames.
 * Clone and the IXmlSerializable methods copy the user-facing values. An ECU read from XML is held
 * by name until SetEcu resolves it against a list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class ObdRequestDefinition : RequestDefinition, IXmlSerializable
    {
        #region Private Fields

        private byte txPayloadLength = 7;
        private uint requestPeriod = 0;
        private EcuDefinition ecu;
        private ObservableCollection<byte> txPayload;
        private byte rxStartBit = 0;
        private byte rxBitLength = 1;
        private byte rxPayloadLength = 0;
        private double rxScale = 1;
        private double rxOffset = 0;
        private DataFormat rxDataFormat;
        /// <summary>
        /// Upper limit per TX payload byte. The first byte is limited to 63, matching the 0x3F mask
        /// applied when it is copied into the reply frames.
        /// </summary>
        private byte[] txPayloadMaxValue = new byte[] { 63, 255, 255, 255, 255, 255, 255, 255 };
        /// <summary>
        /// Clamps value into minimum..maximum; for example, CheckValue(9, 2, 7) gives 7 and
        /// CheckValue(1, 2, 7) gives 2.
        /// </summary>
        private Func<byte, byte, byte, byte> CheckValue = (byte value, byte minimum, byte maximum) =>
        {
            return value > maximum ? maximum : value < minimum ? minimum : value;
        };

        /// <summary>
        /// Computed values of individual bytes sent to VBox to cover an RX section.
        /// </summary>
        private ulong[] rxBytes;

        /// <summary>
        /// One bit per byte for each of up to five rows, marking which bytes the device may mask
        /// where payloads overlap.
        /// </summary>
        private byte[] rxByteEnableMask;

        /// <summary>
        /// One bit per byte for each of up to five rows, marking which bytes of the reply frames
        /// are in use.
        /// </summary>
        private byte[] rxByteVisibilityMask;

        /// <summary>
        /// Prevents infinite recursion.
        /// </summary>
        private bool computingBytes = false;

        /// <summary>
        /// Single-row frame: a 3-byte header plus up to 5 payload bytes fills 8 bytes.
        /// </summary>
        private const int rxSingleRowHeaderLength = 3;
        private const int rxSingleRowFirstRowPayloadMaxLength = 5;

        /// <summary>
        /// First frame of a multi-row reply: a 4-byte header plus 4 payload bytes; each following
        /// frame has a 1-byte header and 7 payload bytes.
        /// </summary>
        private const int rxMultiRowFirstHeaderLength = 4;
        private const int rxMultiRowFirstRowPayloadMaxLength = 4;

        private const int rxMultiRowNextHeaderLength = 1;
        /// <summary>
        /// Sizes every row array; a 32-byte payload needs exactly five rows.
        /// </summary>
        private const int rxMaxRowCount = 5;

        #endregion Private Fields

        #region Public Constructors

        public ObdRequestDefinition()
            : base()
        {
            // Every property change rebuilds the frame patterns. ComputeBytes raises
            // PropertyChanged itself through RxBytes and the masks, which is why it is guarded.
            this.PropertyChanged += (s, e) =>
            {
                ComputeBytes();
            };
        }

        #endregion Public Constructors

        #region Public Properties

        public EcuDefinition Ecu
        {
            get
            {
                return ecu;
            }
            set
            {
                ecu = value;
                RaisePropertyChanged(nameof(Ecu));
            }
        }

        public byte TxPayloadLength
        {
            get
            {
                return txPayloadLength;
            }
            set
            {
                value = CheckValue(value, 2, 7);
                if (value != txPayloadLength)
                {
                    txPayloadLength = value;
                    RaisePropertyChanged(nameof(TxPayloadLength));
                    // TxPayload is announced so bindings re-read it, and the getter then resizes
                    // the collection to the new length.
                    RaisePropertyChanged(nameof(TxPayload));
                    // The value is already clamped to the range 2..7 above, so this recursive
                    // call has no further effect.
                    TxPayloadLength = CheckValue(value, 2, 7);
                }
            }
        }

        public ObservableCollection<byte> TxPayload
        {
            get
            {
                // Created lazily. The first two bytes start at 0 and the rest at 0xFF, so length 4
                // gives [0,0,FF,FF].
                if (this.txPayload == null)
                {
                    this.txPayload = new ObservableCollection<byte>(new byte[txPayloadLength]);
                    // From 3rd byte to 7th byte set to 255
                    for (int i = 2; i < txPayloadLength; i++)
                    {
                        txPayload[i] = 0xFF;
                    }

                    this.txPayload.CollectionChanged += OnTxPayloadCollectionChanged;
                }
                else if (this.txPayload.Count != txPayloadLength)
                {
                    // Keeps the existing bytes up to the new length. Bytes added at position 2 or
                    // later become 0xFF, so [1,2,3] grown to 5 gives [1,2,3,FF,FF], and shrinking
                    // truncates.
                    byte[] tempTxPayoload = new byte[txPayloadLength];
                    for (int i = 0; i < txPayloadLength; i++)
                    {
                        if (i < txPayload.Count)
                        {
                            tempTxPayoload[i] = txPayload[i];
                        }
                        else
                        {
                            if (i >= 2)
                            {
                                tempTxPayoload[i] = 0xFF;
                            }
                        }
                    }

                    if (txPayload != null) txPayload.CollectionChanged -= OnTxPayloadCollectionChanged;
                    txPayload = new ObservableCollection<byte>(new byte[txPayloadLength]);
                    // The new collection already has the target count before it is filled. When
                    // each assignment below triggers ComputeBytes and re-reads TxPayload, the
                    // getter therefore returns it without rebuilding again.
                    txPayload.CollectionChanged += OnTxPayloadCollectionChanged;
                    for (int i = 0; i < txPayloadLength; i++)
                    {
                        txPayload[i] = tempTxPayoload[i];
                    }
                }

                return this.txPayload;
            }
            set
            {
                if (txPayload != null) txPayload.CollectionChanged -= OnTxPayloadCollectionChanged;
                if (value == null)
                {
                    this.txPayload = value;
                }
                else if (value.Count() == txPayloadLength)
                {
                    this.txPayload = value;
                }
                else
                {
                    // A value with a different count is copied into a collection of
                    // txPayloadLength bytes, with unfilled positions left at 0. ReadXml relies on
                    // this when the XML lists fewer bytes.
                    this.txPayload = new ObservableCollection<byte>(new byte[txPayloadLength]);
                    for (int i = 0; i < value.Count(); i++)
                    {
                        this.txPayload[i] = value[i];
                    }
                }

                txPayload.CollectionChanged += OnTxPayloadCollectionChanged;
                RaisePropertyChanged(nameof(TxPayload));
            }
        }

        private void OnTxPayloadCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TxPayload));
        }

        public uint RequestPeriod
        {
            get
            {
                return requestPeriod;
            }
            set
            {
                requestPeriod = value;
                RaisePropertyChanged(nameof(RequestPeriod));
            }
        }

        public byte RxPayloadLength
        {
            get
            {
                return rxPayloadLength;
            }
            set
            {
                // Clamped to 0..32 bytes. If the selected bits no longer fit, the start is moved
                // down; if even the bit length does not fit, the start becomes 0, the length is
                // cut to the payload and Single reverts to Default. For example, start 20 and
                // length 16 with a new payload of 4 (32 bits) give start 16, and a payload of 1
                // gives start 0 and length 8.
                value = CheckValue(value, 0, 32);
                if (value != rxPayloadLength)
                {
                    rxPayloadLength = value;
                    int rxDataLength = value * 8;
                    if (rxDataLength < RxStartBit + RxBitLength)
                    {
                        if (rxDataLength >= RxBitLength)
                            RxStartBit = (byte)(rxDataLength - RxBitLength);
                        else
                        {
                            RxStartBit = 0;
                            if (RxDataFormat == DataFormat.Single)
                                RxDataFormat = DataFormat.Default;
                            RxBitLength = (byte)rxDataLength;
                        }
                    }

                    RaisePropertyChanged(nameof(RxPayloadLength));
                    RaisePropertyChanged(nameof(RxStartBitMaximum));
                    RaisePropertyChanged(nameof(RxBitLengthMaximum));
                    RaisePropertyChanged(nameof(CanSelect32BitRxData));
                    // The value is already clamped to 0..32 above, as in TxPayloadLength.
                    RxPayloadLength = CheckValue(value, 0, 32);
                }
            }
        }

        public bool CanFormatRxData
        {
            get
            {
                // True for bit lengths 1 to 32.
                return rxBitLength > 0 && RxBitLength <= 32;
            }
        }

        public bool CanSelect32BitRxData
        {
            get
            {
                // True when at least 32 bits remain from the start bit to the end of the payload;
                // payload 5 with start 8 gives 40 - 8 = 32.
                return (8 * RxPayloadLength) - RxStartBit >= 32;
            }
        }

        public byte RxStartBitMaximum
        {
            get
            {
                // Last start that still fits the bit length; payload 4 with length 8 gives 24.
                var maximum = (RxPayloadLength * 8) - RxBitLength;

                // With zero length the limit is the last bit index, so payload 4 gives 31.
                if (RxBitLength == 0)
                    maximum--;

                // Single needs 32 bits, so payload 5 limits the start to 8.
                if (RxDataFormat == DataFormat.Single && maximum > (RxPayloadLength * 8) - 32)
                    maximum = (RxPayloadLength * 8) - 32;

                if (maximum < 0)
                    maximum = 0;

                return (byte)maximum;
            }
        }

        public byte RxStartBit
        {
            get
            {
                return rxStartBit;
            }
            set
            {
                rxStartBit = value;
                RaisePropertyChanged(nameof(RxStartBit));
                RaisePropertyChanged(nameof(RxBitLengthMaximum));
                RaisePropertyChanged(nameof(CanSelect32BitRxData));
            }
        }

        public byte RxBitLengthMaximum
        {
            get
            {
                // Bits left from the start bit to the end of the payload, capped at 255 because
                // payload 32 gives 256.
                var maximum = (RxPayloadLength * 8) - RxStartBit;

                if (maximum > 255)
                    maximum = 255;

                return (byte)maximum;
            }
        }

        public byte RxBitLength
        {
            get
            {
                return rxBitLength;
            }
            set
            {
                rxBitLength = value;
                RaisePropertyChanged(nameof(RxBitLength));
                RaisePropertyChanged(nameof(RxStartBitMaximum));
                RaisePropertyChanged(nameof(CanFormatRxData));
            }
        }

        public double RxScale
        {
            get
            {
                // Stored and returned through Maths.Round with 7, so values read back match what
                // was stored.
                return Maths.Round(rxScale, 7);
            }
            set
            {
                rxScale = Maths.Round(value, 7);
                RaisePropertyChanged(nameof(RxScale));
            }
        }

        public double RxOffset
        {
            get
            {
                return Maths.Round(rxOffset, 7);
            }
            set
            {
                rxOffset = Maths.Round(value, 7);
                RaisePropertyChanged(nameof(RxOffset));
            }
        }

        public DataFormat RxDataFormat
        {
            get
            {
                return rxDataFormat;
            }
            set
            {
                rxDataFormat = value;
                // Single forces a 32-bit length before the maximums are announced.
                if (value == DataFormat.Single)
                    RxBitLength = 32;

                RaisePropertyChanged(nameof(RxDataFormat));
                RaisePropertyChanged(nameof(RxStartBitMaximum));
            }
        }

        public byte[] TxPayloadMaxValue
        {
            get
            {
                return txPayloadMaxValue;
            }
        }

        public ulong[] RxBytes
        {
            get
            {
                return rxBytes;
            }
            private set
            {
                rxBytes = value;
                RaisePropertyChanged(nameof(RxBytes));
            }
        }

        public byte[] RxByteEnableMask
        {
            get
            {
                return rxByteEnableMask;
            }
            private set
            {
                rxByteEnableMask = value;
                RaisePropertyChanged(nameof(RxByteEnableMask));
            }
        }

        public byte[] RxByteVisibilityMask
        {
            get
            {
                return rxByteVisibilityMask;
            }
            private set
            {
                rxByteVisibilityMask = value;
                RaisePropertyChanged(nameof(RxByteVisibilityMask));
            }
        }

        #endregion Public Properties

        /// <summary>
        /// ECU name as read from XML, kept until SetEcu finds the matching list entry.
        /// </summary>
        private string InitialEcu
        {
            get; set;
        }

        #region Public Methods

        public override object Clone()
        {
            ObdRequestDefinition item = new ObdRequestDefinition();
            item.Name = this.Name;
            item.Ecu = this.ecu;
            item.RequestPeriod = this.requestPeriod;
            // Set before RxStartBit and RxBitLength, so its fit check runs against the new item's
            // defaults and the copied start and length are kept unchanged.
            item.RxPayloadLength = this.rxPayloadLength;
            item.RxStartBit = this.rxStartBit;
            item.RxBitLength = this.rxBitLength;
            item.RxScale = this.rxScale;
            item.RxOffset = this.rxOffset;
            item.RxDataFormat = this.rxDataFormat;
            // Set before TxPayload so the copied collection already has the right count and is
            // taken as it is. The copy is a new collection, while Ecu still refers to the same
            // object; InitialEcu is not copied.
            item.TxPayloadLength = this.txPayloadLength;
            if (this.TxPayload != null)
            {
                item.TxPayload = new ObservableCollection<byte>(this.TxPayload);
            }

            return item;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Missing numeric or boolean attributes make the Parse calls throw.
            reader.MoveToContent();
            Name = reader.GetAttribute("Name") ?? string.Empty;
            this.InitialEcu = reader.GetAttribute("Ecu");
            RequestPeriod = uint.Parse(reader.GetAttribute("RequestPeriod"));
            // Read before the start and length, as in Clone, so the stored values are not shifted
            // by the fit check.
            RxPayloadLength = byte.Parse(reader.GetAttribute("RxPayloadLength"));
            RxStartBit = byte.Parse(reader.GetAttribute("RxStartBit"));
            RxBitLength = byte.Parse(reader.GetAttribute("RxLength"));
            RxScale = double.Parse(reader.GetAttribute("RxScale"));
            RxOffset = double.Parse(reader.GetAttribute("RxOffset"));
            RxDataFormat = DataFormat.Default;
            // Later checks override earlier ones; if several flags are true, IsSingle wins, and it
            // also forces RxBitLength to 32.
            if (bool.Parse(reader.GetAttribute("IsSigned")))
            {
                RxDataFormat = DataFormat.Signed;
            }

            if (bool.Parse(reader.GetAttribute("IsPseudoSigned")))
            {
                RxDataFormat = DataFormat.PseudoSigned;
            }

            if (bool.Parse(reader.GetAttribute("IsDouble")))
            {
                RxDataFormat = DataFormat.Double;
            }

            if (bool.Parse(reader.GetAttribute("IsSingle")))
            {
                RxDataFormat = DataFormat.Single;
            }

            TxPayloadLength = byte.Parse(reader.GetAttribute("TxPayloadLength"));
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement(); // <ObdRequest id-i>
            if (!empty)
            {
                char[] txPayloadSplitChars = new char[] { ' ' };
                var payload = new System.Collections.Generic.List<byte>((int)this.txPayloadLength);
                string payloadString = reader.ReadElementString(); // <TxPayload>
                // Space-separated decimal bytes, at most TxPayloadLength of them; "1 2" with
                // length 4 becomes [1,2,0,0] through the TxPayload setter.
                payload.AddRange(payloadString.Split(txPayloadSplitChars, StringSplitOptions.RemoveEmptyEntries).Select(item => byte.Parse(item)).Take(this.txPayloadLength));
                TxPayload = new ObservableCollection<byte>(payload);
                reader.ReadEndElement(); // </ObdRequest id-i>
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only attributes and the TxPayload child, so the caller must open and close
            // the surrounding element. At most one of the four format flags is true.
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Ecu", this.Ecu == null ? string.Empty : this.Ecu.Name);
            writer.WriteAttributeString("RequestPeriod", this.RequestPeriod.ToString());
            writer.WriteAttributeString("RxPayloadLength", this.RxPayloadLength.ToString());
            writer.WriteAttributeString("RxStartBit", this.RxStartBit.ToString());
            writer.WriteAttributeString("RxLength", this.RxBitLength.ToString());
            writer.WriteAttributeString("RxScale", this.RxScale.ToString());
            writer.WriteAttributeString("RxOffset", this.RxOffset.ToString());
            writer.WriteAttributeString("IsSigned", (RxDataFormat == DataFormat.Signed).ToString());
            writer.WriteAttributeString("IsPseudoSigned", (RxDataFormat == DataFormat.PseudoSigned).ToString());
            writer.WriteAttributeString("IsDouble", (RxDataFormat == DataFormat.Double).ToString());
            writer.WriteAttributeString("IsSingle", (RxDataFormat == DataFormat.Single).ToString());
            writer.WriteAttributeString("TxPayloadLength", TxPayloadLength.ToString());
            StringBuilder payload = new StringBuilder();
            foreach (byte b in TxPayload)
            {
                payload.Append(b.ToString());
                // Leaves a trailing space, as in "1 2 255 ". ReadXml drops it through
                // RemoveEmptyEntries.
                payload.Append(" ");
            }

            writer.WriteElementString("TxPayload", payload.ToString());
        }
        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Sets the ECU object for this request, where initial ECU name (as read in file) matches the ECU name from provided list.
        /// </summary>
        /// <param name="ecuList">List containing ECU definitions</param>
        internal void SetEcu(ObservableCollection<EcuDefinition> ecuList)
        {
            // Takes the first entry whose Name equals InitialEcu using an ordinal comparison. If
            // none matches, Ecu keeps its current value.
            foreach (EcuDefinition item in ecuList)
            {
                if (string.Equals(item.Name, this.InitialEcu))
                {
                    this.Ecu = item;
                    break;
                }
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Fills <see cref="rxBytes"/>, <see cref="rxByteEnableMask"/> properties with computed values based on current data.
        /// </summary>
        private void ComputeBytes()
        {
            // Reentry from the PropertyChanged raised by the assignments below returns here at
            // once. The finally block clears the flag even if an exception is thrown.
            if (computingBytes)
                return;

            computingBytes = true;
            try
            {

            #region Compute the unmasked part of the RX payload, i.e. the part where significant (not correct/default) PID values are placed

            bool multiRow = RxPayloadLength > rxSingleRowFirstRowPayloadMaxLength;

            int rxPayloadPart;

            //Single row
            if (RxPayloadLength <= rxSingleRowFirstRowPayloadMaxLength)
            {
                rxPayloadPart = rxSingleRowHeaderLength + RxPayloadLength;
            }
            //Multi row
            else
            {
                // Each frame after the first costs one extra header byte, counted by the loop. For
                // a payload of 10 bytes: 14 bytes plus 1 header gives 15, which is 1 full row plus
                // 7 bytes, so 2 rows. For 32 bytes the total is 40, exactly 5 rows.
                var lengthRemaining = rxMultiRowFirstHeaderLength + RxPayloadLength;

                var nextLenghtOffset = 0;

                for (var x = lengthRemaining; x > 8; x -= 8)
                {
                    nextLenghtOffset++;
                    x++;
                }

                rxPayloadPart = lengthRemaining + nextLenghtOffset;
            }

            var fullRows = rxPayloadPart / 8;
            var extraRow = rxPayloadPart % 8;
            var totalRows = fullRows + (extraRow > 0 ? 1 : 0);

            #endregion

            #region Compute the mask for the merging algorithm on the VBox, i.e. the bits that denote if the VBox has anything to do with the relevant datagram

            var rxByteVisibilityMask = new byte[rxMaxRowCount];

            int index = 0;
            for (; index < fullRows; index++)
                rxByteVisibilityMask[index] = 0xFF;

            // Low bits cover the bytes used in the partial last row; 7 bytes give 0xFF >> 1 =
            // 0x7F.
            if (extraRow > 0)
                rxByteVisibilityMask[index] = (byte)(0xFF >> (8 - extraRow));

            this.RxByteVisibilityMask = rxByteVisibilityMask;

            #endregion

            #region Compute the byte enable mask for the hardware merging algorithm, i.e. the bytes that can be masked where payloads are overlapping

            // With bit i standing for byte i, as in the visibility mask, 0xF8 covers bytes 3 to 7,
            // the bytes after the single-row header. In multi-row replies, 0xF0 covers bytes 4 to
            // 7 of the first frame and 0xFE covers bytes 1 to 7 of each later frame.
            var rxByteEnableMask = new byte[] { 0xF8, 0x00, 0x00, 0x00, 0x00 };

            if (multiRow)
            {
                rxByteEnableMask[0] = 0xF0;

                int i = 1;
                for (; i < fullRows; i++)
                    rxByteEnableMask[i] = 0xFE;

                if (extraRow > 0)
                    rxByteEnableMask[i] = 0xFE;
            }

            this.RxByteEnableMask = rxByteEnableMask;

            #endregion

            #region Emit datagrams

            const int payloadDataLength = 8;

            // firstRow and lastRow are payload byte indexes. With zero bit length lastBit would
            // fall below the start, so it is held at the start bit.
            var firstRow = RxStartBit / payloadDataLength;
            var lastBit = RxStartBit + RxBitLength - 1;

            if (lastBit < RxStartBit) lastBit = RxStartBit;

            var lastRow = lastBit / payloadDataLength;

            // Start 4 and length 10 give byte indexes 0 to 1 and masks 0xF0 and 0x3F. Start 2 and
            // length 3 fall in one byte, so both masks become 0xFC & 0x1F = 0x1C.
            byte firstRowMask = (byte)(0xFF << (RxStartBit % payloadDataLength));
            byte lastRowMask = (byte)(0xFF >> ((payloadDataLength - 1) - (lastBit % payloadDataLength)));

            if (firstRow == lastRow)
            {
                firstRowMask &= lastRowMask;
                lastRowMask = firstRowMask;
            }

            var rxBytes = new ulong[rxMaxRowCount];

            #region Single row datagram

            if (!multiRow)
            {
                // Byte 0 carries payload length + 2 in its low nibble, byte 1 the first TX byte
                // masked to 6 bits with 0x40 set, and byte 2 the second TX byte. The value's masks
                // are written from byte 3 onward.
                var singleRowData = new byte[] { (byte)(((0x00) << 4) + ((RxPayloadLength + 2) & 0xF)), (byte)((TxPayload[0] & 0x3F) | 0x40), (byte)TxPayload[1], 0x00, 0x00, 0x00, 0x00, 0x00 };

                if (RxBitLength > 0 && firstRow < rxSingleRowFirstRowPayloadMaxLength)
                {
                    int iFirst = rxSingleRowHeaderLength + firstRow;
                    int iLast = rxSingleRowHeaderLength + lastRow;

                    singleRowData[iFirst] = firstRowMask;
                    // Bytes strictly between the first and last byte are fully selected. With
                    // start 4, length 10 and payload 3, byte 3 gets 0xF0 and byte 4 gets 0x3F.
                    for (int i = iFirst + 1; i < payloadDataLength && i < iLast; i++)
                        singleRowData[i] = 0xFF;

                    if (lastRow < rxSingleRowFirstRowPayloadMaxLength)
                        singleRowData[iLast] = lastRowMask;
                }

                // BitConverter packs the eight bytes in the platform's byte order.
                rxBytes[0] = BitConverter.ToUInt64(singleRowData, 0);
            }

            #endregion

            #region Multi row datagrams

            else
            {
                int rxBytesIndex = 0;

                #region Multi row datagram 1 (first)

                // The first frame starts with 0x10 and then the full length byte payload + 2, and
                // the masks begin at byte 4.
                var multiRowData1 = new byte[] { 0x10, (byte)(RxPayloadLength + 2), (byte)((TxPayload[0] & 0x3F) | 0x40), (byte)TxPayload[1], 0x00, 0x00, 0x00, 0x00 };

                if (RxBitLength > 0 && firstRow < rxMultiRowFirstRowPayloadMaxLength)
                {
                    int iFirst = rxMultiRowFirstHeaderLength + firstRow;
                    int iLast = rxMultiRowFirstHeaderLength + lastRow;

                    multiRowData1[iFirst] = firstRowMask;
                    for (int i = iFirst + 1; i < payloadDataLength && i < iLast; i++)
                        multiRowData1[i] = 0xFF;

                    if (lastRow < rxMultiRowFirstRowPayloadMaxLength)
                        multiRowData1[iLast] = lastRowMask;
                }

                rxBytes[rxBytesIndex] = BitConverter.ToUInt64(multiRowData1, 0);

                #endregion

                int consumedPayloadLength = rxMultiRowFirstRowPayloadMaxLength;
                rxBytesIndex++;

                #region Multi row datagrams 2..n (next)

                for (; rxBytesIndex < totalRows; rxBytesIndex++)
                {
                    // Later frames start with their sequence number modulo 32, combined with 0x20.
                    var multiRowDataNext = new byte[] { (byte)((rxBytesIndex % 32) | 0x20), 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                    if (RxBitLength > 0)
                    {
                        // Payload byte indexes are shifted into this frame by subtracting the
                        // bytes consumed so far and adding the 1-byte header. With payload 10,
                        // start 40 and length 16, bytes 5 and 6 land at positions 2 and 3 of frame
                        // 1. Positions outside 1..7 are skipped.
                        var first = firstRow - consumedPayloadLength + rxMultiRowNextHeaderLength;
                        var last = lastRow - consumedPayloadLength + rxMultiRowNextHeaderLength;

                        if (first >= rxMultiRowNextHeaderLength && first < payloadDataLength)
                            multiRowDataNext[first] = firstRowMask;

                        int mbegin = first + 1;
                        if (mbegin < rxMultiRowNextHeaderLength)
                            mbegin = rxMultiRowNextHeaderLength;

                        int mend = last - 1;
                        if (mend >= payloadDataLength)
                            mend = payloadDataLength - 1;

                        for (int i = mbegin; i <= mend; i++)
                            multiRowDataNext[i] = 0xFF;

                        if (last >= rxMultiRowNextHeaderLength && last < payloadDataLength)
                            multiRowDataNext[last] = lastRowMask;
                    }

                    rxBytes[rxBytesIndex] = BitConverter.ToUInt64(multiRowDataNext, 0);
                    consumedPayloadLength += payloadDataLength - rxMultiRowNextHeaderLength;
                }

                #endregion
            }

            #endregion

            // Rows past totalRows stay 0.
            this.RxBytes = rxBytes;

            #endregion
            }
            finally
            {
                computingBytes = false;
            }
        }
        #endregion Private Methods
    }
}
