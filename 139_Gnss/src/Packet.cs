/*
 * Converts between raw byte frames and message objects in both directions. A frame starts with a
 * fixed-length text tag that names the message kind, then a two-byte length, then a body whose
 * layout depends on the kind. The buffer constructor identifies the kind with ParseMessageType,
 * checks the frame with ParseLength, and decodes the body into fields. WriteToBytes reverses this
 * from the same fields into _packageBytes and is run again on every Serialized read. BuildFrame
 * writes only the tag and length, for callers that append the body themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;

using static ResourceArrays;
using static StringDecryptor;

/// <summary>
/// Holds one message; its fields are filled either by the buffer constructor or by setters, and
/// WriteToBytes reads them back to rebuild the frame.
/// </summary>
internal class Packet {
    private const int PackageIdStartPosition = 0;
    private const int PackageIdLength = 5;
    private const int PayloadLengthStartPosition = 4;
    public const int MaxPayloadSize = 128;

    /// <summary>
    /// Returns -1 when the buffer is shorter than GetIntElement(12) bytes, when the tag is not
    /// recognised, or when the decoded length is over the GetIntElement(23) limit. The length is
    /// the byte at index GetIntElement(21), the first index after the tag, plus the byte at
    /// GetIntElement(22) shifted left by GetIntElement(12) bits; with shift s, bytes L and H give L
    /// + (H &lt;&lt; s). The value counts the header as well: BuildFrame adds GetIntElement(12) to
    /// the payload length, and the Data case subtracts it again.
    /// </summary>
    public static int ParseLength(ReadOnlySpan<byte> buffer){
        if(buffer.Length < GetIntElement(12)) {
            return -1;
        }

        if((int)ParseMessageType(buffer) == GetIntElement(14)){
            return -1;
        }
        int length = buffer[GetIntElement(21)] + (buffer[GetIntElement(22)]<<GetIntElement(12));
        if(length > GetIntElement(23)){
            return -1;
        }
        return length;
    }

    /// <summary>
    /// Rebuilt from scratch by each WriteToBytes call; it is never read directly, only copied out
    /// through Serialized.
    /// </summary>
    private readonly List<byte> _packageBytes = new();
    /// <summary>
    /// Set only in the constructors; the buffer constructor replaces it with the GetIntElement(14)
    /// sentinel when a frame is rejected, so callers must check Kind before using other properties.
    /// </summary>
    private readonly MessageType _packageType;
    private byte[] _payload;
    private byte _state;
    /// <summary>
    /// -1 means not yet known. DeclaredLength uses this to decide whether WriteToBytes must run
    /// first.
    /// </summary>
    private int _packageLength;
    private int statuscode;
    /// <summary>
    /// Exposed as SessionId; Event parsing fills it, and Event and Sync serialization write it
    /// back.
    /// </summary>
    private int _gpstime;
    private bool _thermalFault;
    private bool _locationFault;
    private bool _attitudeFault;
    private int _meAccuracy;
    private bool _notiBack;
    /// <summary>
    /// For outgoing messages: only the kind is set, and the length stays at -1 until the first
    /// serialization.
    /// </summary>
    public Packet(MessageType type) {
        _packageType = type;
        _packageLength = -1;
    }
    /// <summary>
    /// parse buffer to specific package
    /// </summary>
    public Packet(ReadOnlySpan<byte> buffer){
        // Type detection runs first; an unknown tag returns at once, with the sentinel already in
        // _packageType.
        _packageBytes = new List<byte>();
        _packageType = ParseMessageType(buffer);
        if((int)_packageType == GetIntElement(14)){
            return;
        }
        var length = ParseLength(buffer);
        // Rejects frames whose declared length is below the header size, or whose declared length
        // the buffer does not fully hold; the kind is then downgraded to the sentinel.
        if(length < GetIntElement(12) || buffer.Length<length){
            _packageType = (MessageType)GetIntElement(14);
            return;
        }
        _packageLength = length;
        switch(_packageType){
            case MessageType.Data:
                // The Data payload is everything after the header: the declared length minus
                // GetIntElement(12) bytes, starting at that same offset.
                _payload = new byte[length - GetIntElement(12)];
                buffer.Slice(GetIntElement(12), _payload.Length).CopyTo(_payload);
                break;
            case MessageType.Event:
                // The flag byte is read at index GetIntElement(25), so the declared length has to
                // go beyond that index or the packet is marked invalid.
                if(length <= GetIntElement(25)){
                    _packageType = (MessageType)GetIntElement(14);
                    break;
                }
                // BitConverter.ToInt32 reads four bytes in machine byte order. The first value
                // becomes Timestamp and the one at GetIntElement(24) becomes SessionId.
                statuscode = BitConverter.ToInt32(buffer[GetIntElement(12)..]);
                _gpstime = BitConverter.ToInt32(buffer[GetIntElement(24)..]);
                // One flag byte holds three fault bits, tested with separate masks, and a small
                // field. Because >> binds tighter than &, ChannelCode is the byte shifted right by
                // GetIntElement(10) and then masked with GetIntElement(15).
                var flag = buffer[GetIntElement(25)];
                _thermalFault = (flag & GetIntElement(1)) > GetIntElement(5);
                _locationFault = (flag & GetIntElement(26)) > GetIntElement(5);
                _attitudeFault = (flag & GetIntElement(25)) > GetIntElement(5);
                _meAccuracy = flag >> GetIntElement(10) & GetIntElement(15);
                break;
            case MessageType.State:
                _state = buffer[GetIntElement(12)];
                break;
            // State byte at the header offset, then one value byte at GetIntElement(16), which
            // becomes the one-element payload.
            case MessageType.Option:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[GetIntElement(1)];
                _payload[GetIntElement(5)] = buffer[GetIntElement(16)];
                break;
            // Same layout as Option, plus an acknowledgement byte at GetIntElement(27); any
            // nonzero value sets AckRequested.
            case MessageType.SetCallBackPort:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[GetIntElement(1)];
                _payload[GetIntElement(5)] = buffer[GetIntElement(16)];
                _notiBack = buffer[GetIntElement(27)] > GetIntElement(5);
                break;
            case MessageType.POSTION_SUBSCRIPTION:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[GetIntElement(1)];
                _payload[GetIntElement(5)] = buffer[GetIntElement(16)];
                _notiBack = buffer[GetIntElement(27)] > GetIntElement(5);
                break;
            // The byte at GetIntElement(16) sets only the payload size; no bytes are copied, so
            // the array stays zero-filled. EXE serialization writes back only this length.
            case MessageType.EXE:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[(int)buffer[GetIntElement(16)]];
                break;
            case MessageType.EXE_RESP:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[(int)buffer[GetIntElement(16)]];
                // For EXE_RESP the payload bytes follow the count byte, starting at
                // GetIntElement(27).
                buffer.Slice(GetIntElement(27), _payload.Length).CopyTo(_payload);
                break;
            case MessageType.EXE_RESP_SUBSCRIPTION:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[(int)buffer[GetIntElement(16)]];
                _notiBack = buffer[GetIntElement(27)] > GetIntElement(5);
                // Payload bytes are copied only when the acknowledgement byte is set; otherwise
                // the payload keeps its stated length and stays zero-filled. This matches
                // WriteToBytes, which appends the payload only when _notiBack is true.
                if(_notiBack){
                    buffer.Slice(GetIntElement(28), _payload.Length).CopyTo(_payload);
                }
                break;
            case MessageType.Notify:
                _state = buffer[GetIntElement(12)];
                _payload = new byte[(int)buffer[GetIntElement(16)]];
                _notiBack = buffer[GetIntElement(27)] > GetIntElement(5);
                break;
            // Command carries one byte right after the header. It is kept as payload[0], and
            // _state is left alone.
            case MessageType.Command:
                _payload = new byte[GetIntElement(1)];
                _payload[GetIntElement(5)] = buffer[GetIntElement(12)];
                break;
        }
    }
    /// <summary>
    /// Returns the tag followed by a two-byte length of payloadLength + GetIntElement(12); the
    /// payload itself is not included. The ushort cast wraps values above 65535. position advances
    /// by each part's length, so the length bytes land right after the tag.
    /// </summary>
    public static byte[] BuildFrame(int payloadLength, MessageType messageType = MessageType.Data) {
            byte[] packageType = GetHeaderBytes(messageType);
            byte[] packageLength = BitConverter.GetBytes((ushort)(payloadLength + GetIntElement(12)));
            int position = GetIntElement(5);
            byte[] Packagebytes = new byte[packageType.Length + packageLength.Length];
            ReadOnlySpan<byte> packageType2 = new ReadOnlySpan<byte>(packageType);
            packageType2.CopyTo(new Span<byte>(Packagebytes).Slice(position, packageType2.Length));
            position += packageType2.Length;
            ReadOnlySpan<byte> packageLength2 = new(packageLength);
            packageLength2.CopyTo(new Span<byte>(Packagebytes).Slice(position, packageLength2.Length));
            position += packageLength2.Length;
            return Packagebytes;
    }
    /// <summary>
    /// Rebuilds the frame on every read and returns a new array, so edits to the result do not
    /// affect the packet.
    /// </summary>
    public byte[] Serialized {
        get{
            WriteToBytes();
            return _packageBytes.ToArray();
        }
    }
    public MessageType Kind {
        get{
            return _packageType;
        }
    }

    /// <summary>
    /// For kinds whose value equals GetIntElement(10) or GetIntElement(29), values above
    /// GetIntElement(22) are ignored without error; other kinds accept any byte.
    /// </summary>
    public byte SubKind {
        get{
            return _state;
        }
        set{
            if((int)_packageType == GetIntElement(10) || (int)_packageType == GetIntElement(29)){
                if( value > GetIntElement(22) ) {
                    return;
                }
            }
            _state = value;
        }
    }
    /// <summary>
    /// Replaces any existing payload with a one-byte array holding value.
    /// </summary>
    public bool SetSingleByte(byte value) {
        _payload = new byte[GetIntElement(1)];
        _payload[GetIntElement(5)] = value;
        return GetIntElement(1) != 0;
    }

    /// <summary>
    /// set payload
    /// </summary>
    public int SetPayload(byte[] buffer, int index = 0, int length = -1) {
        // A negative length means "from index to the end". For example, a 20-byte buffer with
        // index 5 and length -1 copies 15 bytes, unless GetIntElement(30) is lower, in which case
        // it caps the count. Array.Copy throws if index plus length goes past the buffer. The
        // count actually stored is returned.
        if (length < GetIntElement(5)) {
            length = buffer.Length - index;
        }
        if (length > GetIntElement(30)) {
            length = GetIntElement(30);
        }
        _payload = new byte[length];
        System.Array.Copy(buffer, index, _payload, GetIntElement(5), length);
        return length;
    }

    /// <summary>
    /// get the payload[0]
    /// </summary>
    public byte PayloadHead {
        // Falls back to GetIntElement(5) as a byte when there is no payload or it is empty.
        get{
            if (_payload != null && _payload.Length > 0) {
                return _payload[GetIntElement(5)];
            }
            return (byte)GetIntElement(5);
        }
    }

    /// <summary>
    /// get the payload[n]
    /// </summary>
    public byte[] Payload {
        // Returns the internal array itself, not a copy, so a caller's writes change what is later
        // serialized. A missing payload reads as an empty array.
        get{
            if (_payload != null) {
                return _payload;
            }
            return System.Array.Empty<byte>();
        }
    }
    /// <summary>
    /// get the package length
    /// </summary>
    public int DeclaredLength {
        // Parsed packets keep the length from ParseLength. Built packets serialize once on first
        // read, after which the value is cached. Later payload changes show up here only after
        // Serialized is read, because that rebuilds the frame.
        get{
            if (_packageLength == -1) {
                WriteToBytes();
            }
            return _packageLength;
        }
    }
    /// <summary>
    /// Reads and writes _gpstime, the second 32-bit value of an Event frame and the body of a Sync
    /// frame.
    /// </summary>
    public int SessionId {
        get{
            return _gpstime;
        }
        set{
            _gpstime=value;
        }
    }

    /// <summary>
    /// Backed by statuscode, the first 32-bit value of an Event frame. It can be set only by
    /// parsing.
    /// </summary>
    public int Timestamp {
        get{
            return statuscode;
        }
        private set{
            statuscode = value;
        }
    }

    public bool FlagOne {
        get{
            return _thermalFault;
        }
        private set{
            _thermalFault = value;
        }
    }
    /// <summary>
    /// Filled only from the Event flag byte, and never written back by WriteToBytes.
    /// </summary>
    public int ChannelCode {
        get{
            return _meAccuracy;
        }
        private set{
            _meAccuracy = value;
        }
    }
    public bool AckRequested {
        get{
            return _notiBack;
        }
        private set{
            _notiBack = value;
        }
    }

    /// <summary>
    /// get payload length
    /// </summary>
    public int PayloadLength {
        // A null payload counts as GetIntElement(5) rather than throwing.
        get{
            return _payload?.Length ?? GetIntElement(5);
        }
    }

    public bool FlagTwo {
        get{
            return _locationFault;
        }
    }

    public bool FlagThree {
        get{
            return _attitudeFault;
        }
    }

    /// <summary>
    /// Each listed kind maps to its ASCII-encoded tag text. Any kind not listed throws
    /// ArgumentOutOfRangeException, which makes both BuildFrame and Serialized throw for that kind.
    /// </summary>
    private static byte[] GetHeaderBytes(MessageType packageType){
        byte[] bytes;
        switch(packageType){
            case MessageType.Data:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",57496));
                break;
            case MessageType.Event:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",62048));
                break;
            case MessageType.State:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",58052));
                break;
            case MessageType.Option:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",57970));
                break;
            case MessageType.SetCallBackPort:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",62992));
                break;
            case MessageType.POSTION_SUBSCRIPTION:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",60921));
                break;
            case MessageType.EXE:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",60520));
                break;
            case MessageType.EXE_RESP:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",60028));
                break;
            case MessageType.EXE_RESP_SUBSCRIPTION:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",61796));
                break;
            case MessageType.Notify:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",60816));
                break;
            case MessageType.Command:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",62347));
                break;
            case MessageType.Query:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",58026));
                break;
            case MessageType.Sync:
                bytes = Encoding.ASCII.GetBytes(Decrypt("",57359));
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(packageType));
        }
        return bytes;
    }
    /// <summary>
    /// Reads the first GetIntElement(21) bytes as UTF-8. Multi-byte sequences shorten the string,
    /// so the length check rejects them. The character at index GetIntElement(10) narrows the
    /// candidates: two values are checked directly, and for the rest their offset from
    /// GetIntElement(20) picks a case group. Only an exact text match returns a kind; a mismatch, a
    /// short buffer or any exception returns the GetIntElement(14) sentinel.
    /// </summary>
    private static MessageType ParseMessageType(ReadOnlySpan<byte> buffer){
        if(buffer.Length < GetIntElement(21)){
            return (MessageType)GetIntElement(14);
        }
        try{
            string str = Encoding.UTF8.GetString(buffer.Slice(GetIntElement(5), GetIntElement(21)));
            if(str != null && str.Length == GetIntElement(21)){
                char key = str[GetIntElement(10)];
                if(key == GetIntElement(31)){
                    if(str == Decrypt("", 57544)) return (MessageType)GetIntElement(5);
                } else if(key == GetIntElement(32)){
                    if(str == Decrypt("", 61642)) return (MessageType)GetIntElement(3);
                } else {
                    // Offsets with no case, and groups where no text matches, fall through to the
                    // sentinel return below.
                    switch(key - GetIntElement(20)){
                        case 0:
                            if(str == Decrypt("", 59629)) return (MessageType)GetIntElement(12);
                            if(str == Decrypt("", 60205)) return (MessageType)GetIntElement(16);
                            break;
                        case 2:
                            if(str == Decrypt("", 62504)) return (MessageType)GetIntElement(21);
                            if(str == Decrypt("", 59983)) return (MessageType)GetIntElement(27);
                            if(str == Decrypt("", 61436)) return (MessageType)GetIntElement(28);
                            break;
                        case 3:
                            if(str == Decrypt("", 63511)) return (MessageType)GetIntElement(8);
                            break;
                        case 4:
                            if(str == Decrypt("", 61354)) return (MessageType)GetIntElement(10);
                            if(str == Decrypt("", 57817)) return (MessageType)GetIntElement(29);
                            if(str == Decrypt("", 60796)) return (MessageType)GetIntElement(24);
                            break;
                        case 5:
                            if(str == Decrypt("", 62332)) return (MessageType)GetIntElement(1);
                            break;
                        case 7:
                            if(str == Decrypt("", 61047)) return (MessageType)GetIntElement(22);
                            break;
                    }
                }
            }
            return (MessageType)GetIntElement(14);
        }catch(Exception){
            return (MessageType)GetIntElement(14);
        }
    }
    /// <summary>
    /// Clears the cache, writes the tag, then a length and body chosen by kind. Payload-based kinds
    /// write only the tag when _payload is null. The last step records the total byte count as
    /// _packageLength.
    /// </summary>
    private void WriteToBytes() {
        // Wipe out any stored binary representation.
        _packageBytes.Clear();

        _packageBytes.AddRange(GetHeaderBytes(_packageType));

        switch(_packageType){
            case MessageType.Data:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)(GetIntElement(12) + _payload.Length)));
                    _packageBytes.AddRange(_payload);
                }
                break;
            case MessageType.Event:
                // Fixed length, then the two 32-bit values, then one flag byte built from
                // _thermalFault alone.
                _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(33)));
                _packageBytes.AddRange(BitConverter.GetBytes((uint)statuscode));
                _packageBytes.AddRange(BitConverter.GetBytes((uint)_gpstime));
                if(_thermalFault){
                    _packageBytes.Add((byte)GetIntElement(1));
                } else {
                    _packageBytes.Add((byte)GetIntElement(5));
                }
                break;
            case MessageType.State:
                _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(16)));
                _packageBytes.Add(_state);
                break;
            case MessageType.Option:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(27)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add(_payload[GetIntElement(5)]);
                }
                break;
            case MessageType.SetCallBackPort:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(28)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add(_payload[GetIntElement(5)]);
                    if (_notiBack) {
                        _packageBytes.Add((byte)GetIntElement(1));
                    } else {
                        _packageBytes.Add((byte)GetIntElement(5));
                    }
                }
                break;
            case MessageType.POSTION_SUBSCRIPTION:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(28)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add(_payload[GetIntElement(5)]);
                    if (_notiBack) {
                        _packageBytes.Add((byte)GetIntElement(1));
                    } else {
                        _packageBytes.Add((byte)GetIntElement(5));
                    }
                }
                break;
            case MessageType.EXE:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(27)));
                    _packageBytes.Add(_state);
                    // EXE writes the payload's length as a byte but not its contents, matching how
                    // the parser only sizes that payload.
                    _packageBytes.Add((byte)_payload.Length);
                }
                break;
            case MessageType.EXE_RESP:
                if(_payload != null){
                    // The length field is GetIntElement(27) plus the payload size, because the
                    // payload follows the state and count bytes.
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)(GetIntElement(27) + _payload.Length)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add((byte)_payload.Length);
                    _packageBytes.AddRange(_payload);
                }
                break;
            case MessageType.EXE_RESP_SUBSCRIPTION:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)(GetIntElement(27) + _payload.Length)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add((byte)_payload.Length);
                    // The payload follows the acknowledgement byte only when it is set, which
                    // mirrors the parser's condition.
                    if (_notiBack) {
                        _packageBytes.Add((byte)GetIntElement(1));
                        _packageBytes.AddRange(_payload);
                    } else {
                        _packageBytes.Add((byte)GetIntElement(5));
                    }
                }
                break;
            case MessageType.Notify:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)(GetIntElement(27) + _payload.Length)));
                    _packageBytes.Add(_state);
                    _packageBytes.Add((byte)_payload.Length);
                    if (_notiBack) {
                        _packageBytes.Add((byte)GetIntElement(1));
                    } else {
                        _packageBytes.Add((byte)GetIntElement(5));
                    }
                }
                break;
            case MessageType.Command:
                if(_payload != null){
                    _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(16)));
                    _packageBytes.Add(_payload[GetIntElement(5)]);
                }
                break;
            // Query has a fixed body of two constant bytes and reads no fields.
            case MessageType.Query:
                _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(27)));
                _packageBytes.Add((byte)GetIntElement(34));
                _packageBytes.Add((byte)GetIntElement(35));
                break;
            case MessageType.Sync:
                // Sync has a fixed length followed by _gpstime as four bytes.
                _packageBytes.AddRange(BitConverter.GetBytes((ushort)GetIntElement(24)));
                _packageBytes.AddRange(BitConverter.GetBytes((uint)_gpstime));
                break;
        }
        // This count includes the tag and length bytes, the same convention the value from
        // ParseLength follows.
        _packageLength = _packageBytes.Count;
    }
}
