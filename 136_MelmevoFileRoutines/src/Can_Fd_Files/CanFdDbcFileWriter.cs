/*
 * Builds CAN database (DBC) text from an ICanFdFile and saves it as code page 1252, either to a
 * file or to a memory stream. GenerateDbcFile passes one StringBuilder through the section writers
 * in a fixed order: header, nodes, value tables, messages with signals, comments, attributes,
 * signal value types and value descriptions. WriteAttributes first calls ApplyCanFdAttributes,
 * which adds bus, frame-format and bit-rate-switch attributes to the shared CanFdFile when it is
 * CAN FD, so saving changes the model. WriteHeader can also add a symbol to the newSignals field,
 * and that entry stays for later saves.
 */
namespace Melmevo.FileRoutines.Can_Fd_Files;

using System;
using System.Collections.Generic;
using System.Text;
using DataSource;
using DataSource.CanFd;
using DataSource.CanFd.Interfaces;
using System.IO;
using System.Linq;

/// <summary>
/// An instance keeps the model it was built with, and each Save regenerates the whole text from
/// that model.
/// </summary>
public class CanFdDbcFileWriter : CanFdDbcFileBase
{
    #region Constructors

    public CanFdDbcFileWriter(ICanFdFile canFdFile) => this.CanFdFile = canFdFile;

    #endregion Constructors

    #region Methods

    /// <summary>
    /// The position in this list is the enum number written for VFrameFormat. ApplyCanFdAttributes
    /// uses IndexOf, so StandardCAN gives 0, ExtendedCAN 1, StandardCAN_FD 14 and ExtendedCAN_FD
    /// 15, and the twelve reserved entries hold the FD names at those positions.
    /// </summary>
    private readonly List<string> frameTypes = new List<string>(new string[] { "StandardCAN", "ExtendedCAN", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "reserved", "StandardCAN_FD", "ExtendedCAN_FD" });
    /// <summary>
    /// Symbols listed under NS_, one per tab-indented line, in this order.
    /// </summary>
    private readonly List<string> newSignals = new List<string>(new string[] { "NS_DESC_", "CM_", "BA_DEF_", "BA_", "VAL_", "CAT_DEF_", "CAT_", "FILTER", "BA_DEF_DEF_", "EV_DATA_", "ENVVAR_DATA_", "SGTYPE_", "SGTYPE_VAL_", "BA_DEF_SGTYPE_", "BA_SGTYPE_", "SIG_TYPE_REF_", "VAL_TABLE_", "SIG_GROUP_", "SIG_VALTYPE_", "SIGTYPE_VALTYPE_", "BO_TX_BU_", "BA_DEF_REL_", "BA_REL_", "BA_DEF_DEF_REL_", "BU_SG_REL_", "BU_EV_REL_", "BU_BO_REL_" });

    private StringBuilder WriteHeader(StringBuilder headerWriter)
    {
        // A signal counts as multiplexed when its indicator starts with m in either case, for
        // example m0 or M. Only then is SignalMultiValueMarker added, and the Contains check stops
        // a second save from listing it twice.
        if (this.CanFdFile.Messages.Any(m => m.Signals.Any(s => s.MultiplexerIndicator.StartsWith("m", StringComparison.InvariantCultureIgnoreCase))) && !this.newSignals.Contains(SignalMultiValueMarker))
        {
            this.newSignals.Add(SignalMultiValueMarker);
        }

        // Create file headers for VERSION, newsymbols. Include a line for each new symbol added
        _ = headerWriter.AppendLine("VERSION \"\"")
            .AppendLine()
            .AppendLine()
            .AppendLine("NS_ : ")
            .Append(string.Join(Environment.NewLine, this.newSignals.Select(g => "\t" + g)))
            .AppendLine()
            .AppendLine()

            // (This bit is unused)
            .AppendLine("BS_:")
            .AppendLine();

        return headerWriter;
    }

    private StringBuilder WriteNodes(StringBuilder nodeWriter) // Node or unit names
    {
        // With nodes A and B this gives " A B" after the marker, each name passed through
        // ValidateCIdentifier. With no nodes the marker line is written alone.
        string nodeString = this.CanFdFile.Nodes.Any()
            ? " " + string.Join(" ", this.CanFdFile.Nodes.Select(n => ValidateCIdentifier(n.Name)))
            : string.Empty;
        _ = nodeWriter.AppendLine(NodeMarker + nodeString)
            .AppendLine();

        return nodeWriter;
    }

    private StringBuilder WriteValueTables(StringBuilder tableWriter) // Value tables
    {
        foreach (ICanValueTable table in this.CanFdFile.ValueTables)
        {
            // One line per table: the name, then each entry's ToDbcString separated by spaces,
            // then a semicolon. A table with no entries still writes its name, a space and ";".
            _ = tableWriter.AppendLine(ValueTableMarker + table.Name + " " + string.Join(" ", table.Entries.Select(e => e.ToDbcString())) + ";");
        }

        // The blank line is written even when there are no tables.
        _ = tableWriter.AppendLine();

        return tableWriter;
    }

    private StringBuilder WriteMessages(StringBuilder messageWriter)
    {
        foreach (ICanFdMessage message in this.CanFdFile.Messages)
        {
            // A null or empty transmitter is written as the placeholder node Vector__XXX, so the
            // sender field is never blank.
            _ = messageWriter.AppendLine($"{MessageMarker}{message.MessageId} {ValidateCIdentifier(message.MessageName)}: {message.MessageSize} {(string.IsNullOrEmpty(message.Transmitter) ? "Vector__XXX" : message.Transmitter)}");

            foreach (ICanFdSignal sig in message.Signals)
            {
                // Signal lines are indented one space. Byte order is 1 for Intel and 0 otherwise,
                // and only Unsigned gets "+". The multiplexer indicator is added only when it is
                // not blank after trimming, but the untrimmed text is written. Example: Intel
                // unsigned, start 8, size 16, factor 0.1, offset 0, range 0 to 100 gives ":
                // 8|16@1+ (0.1,0) [0|100]".
                _ = messageWriter.AppendLine(" " + $"{SignalMarker}{ValidateCIdentifier(sig.SignalName)}{(!string.IsNullOrEmpty(sig.MultiplexerIndicator.Trim()) ? " " + sig.MultiplexerIndicator : string.Empty)} : {sig.StartBit}|{sig.SignalSize}@{(sig.ByteOrder == ByteOrder.Intel ? 1 : 0)}{(sig.ValueType == DataFormat.Unsigned ? "+" : "-")} ({sig.Factor},{sig.Offset}) [{sig.Minimum}|{sig.Maximum}] \"{sig.Unit}\" {(string.IsNullOrEmpty(sig.Receiver) ? "Vector__XXX" : sig.Receiver)}");
            }

            _ = messageWriter.AppendLine();
        }

        return messageWriter;
    }

    private StringBuilder WriteAttributes(StringBuilder attributeWriter)
    {
        // Apply the CAN FD attributes. These are defined as the BusType, VFrameFormat and CANFD_BRS
        this.ApplyCanFdAttributes();

        // Each pair holds an object-type keyword and its attribute list. The keyword is empty for
        // network-level attributes. The order of the pairs sets the order of the definition and
        // default lines.
        var attributeQueue = new[]
        {
            (string.Empty, this.CanFdFile.Attributes),
            (ObjectTypeNode, this.CanFdFile.NodeAttributes),
            (ObjectTypeMessage, this.CanFdFile.MessageAttributes),
            (ObjectTypeSignal, this.CanFdFile.SignalAttributes),
            (ObjectTypeEnvironmentVariable, this.CanFdFile.EnvironmentVariableAttributes)
        };

        // All definitions come before all defaults, and both come before any value lines.
        this.ProcessAttributeDefinitions(ref attributeWriter, attributeQueue);
        this.ProcessAttributeDefaults(ref attributeWriter, attributeQueue);

        // Values are written for the file itself, then nodes, then messages, then environment
        // variables. Signal values are reached through each message by recursion, so signals are
        // not passed here.
        this.ProcessAttributeValues(ref attributeWriter, string.Empty, string.Empty, this.CanFdFile);
        this.ProcessAttributeValues(ref attributeWriter, ObjectTypeNode, string.Empty, this.CanFdFile.Nodes.ToArray());
        this.ProcessAttributeValues(ref attributeWriter, ObjectTypeMessage, string.Empty, this.CanFdFile.Messages.ToArray());
        this.ProcessAttributeValues(ref attributeWriter, ObjectTypeEnvironmentVariable, string.Empty, this.CanFdFile.EnvironmentVariables.ToArray());

        return attributeWriter;
    }

    /// <summary>
    /// Owners whose attribute list is null write no values of their own. For a message, its signals are processed
    /// after its own values, with the message id passed as objectParameter so signal lines read
    /// "BA_ "name" SG_ id signal value;".
    /// </summary>
    private void ProcessAttributeValues<T>(ref StringBuilder valuesWriter, string objectType, string objectParameter, params T[] owners) where T : ICanAttributeList
    {
        foreach (T owner in owners)
        {
            foreach (ICanAttribute attrib in owner.Attributes ?? Enumerable.Empty<ICanAttribute>())
            {
                // The keyword is followed by a space only when it is not empty. A network
                // attribute therefore reads BA_ "BusType" followed directly by its value.
                valuesWriter.Append("BA_ \"" + attrib.Name + "\" " + objectType + (!string.Equals(objectType, string.Empty) ? " " : string.Empty));

                // The owner's name or id is added only when both the keyword and the owner's
                // runtime type match.
                if (string.Equals(objectType, ObjectTypeNode) && owner is ICanNode)
                {
                    valuesWriter.Append(((ICanNode)owner).Name + " ");
                }

                if (string.Equals(objectType, ObjectTypeMessage) && owner is ICanFdMessage)
                {
                    valuesWriter.Append($"{((ICanFdMessage)owner).MessageId} ");
                }

                if (string.Equals(objectType, ObjectTypeSignal) && owner is ICanFdSignal)
                {
                    valuesWriter.Append(objectParameter + " " + ((ICanFdSignal)owner).SignalName + " ");
                }

                // Only string values are quoted. Enum values are written bare, so a VFrameFormat
                // of 14 is written as 14;.
                var attrDelimToken = string.Equals(attrib.ValueType, AttributeTypeString)
                    ? "\""
                    : string.Empty;

                valuesWriter.AppendLine(attrDelimToken + attrib.Value + attrDelimToken + ";");
            }

            // Signals are handled after the message's own values. Signals are not messages, so the
            // recursion goes only one level deep.
            if (owner is ICanFdMessage message)
            {
                this.ProcessAttributeValues(ref valuesWriter, ObjectTypeSignal, $"{message.MessageId}", message.Signals.ToArray());
            }

        }
    }

    private void ProcessAttributeDefaults(ref StringBuilder defaultsWriter, params (string owningObject, IList<ICanAttribute> attributeCollection)[] attributeQueue)
    {
        foreach (var (owningObject, attributeCollection) in attributeQueue)
        {
            foreach (ICanAttribute attribute in attributeCollection)
            {
                // Defaults quote both enum and string types, unlike value lines. For example,
                // CANFD_BRS gives BA_DEF_DEF_  "CANFD_BRS" "1";.
                var delimitAttributeValue = string.Equals(attribute.ValueType, AttributeTypeEnum)
                    || string.Equals(attribute.ValueType, AttributeTypeString)
                    ? "\""
                    : string.Empty;

                defaultsWriter.AppendLine("BA_DEF_DEF_  \"" + attribute.Name + "\" " + delimitAttributeValue + attribute.Default + delimitAttributeValue + ";");
            }
        }
    }

    private void ProcessAttributeDefinitions(ref StringBuilder definitionsWriter, params (string owningObject, IList<ICanAttribute> attributeCollection)[] attributeQueue)
    {
        foreach (var (owningObject, attributeCollection) in attributeQueue)
        {
            foreach (ICanAttribute attribute in attributeCollection)
            {
                string values = ToAttributeDefinitionValues(attribute);
                // The line takes the keyword's own space plus the space before the quoted name, so
                // a network attribute reads BA_DEF_ followed by two spaces and the name.
                definitionsWriter.AppendLine("BA_DEF_ " + owningObject + (!string.Equals(owningObject, string.Empty) ? " " : string.Empty) + " \"" + attribute.Name + "\" " + attribute.ValueType + " " + values + ";");
            }
        }
    }

    private StringBuilder WriteSignalValueTypes(StringBuilder signalTypeWriter)
    {
        foreach (ICanFdMessage message in this.CanFdFile.Messages)
        {
            // Only formats other than Unsigned and Signed get a value-type line.
            foreach (ICanFdSignal signal in message.Signals.Where(s => s.ValueType != DataFormat.Unsigned && s.ValueType != DataFormat.Signed))
            {
                // FloatingLittleEndian maps to 1, DoubleLittleEndian to 2, and any other
                // non-integer format to 3.
                _ = signalTypeWriter.AppendLine($"{SignalValueType} {message.MessageId} {ValidateCIdentifier(signal.SignalName)} : {(signal.ValueType == DataFormat.FloatingLittleEndian ? "1" : signal.ValueType == DataFormat.DoubleLittleEndian ? "2" : "3")} ;");
            }
        }

        return signalTypeWriter;
    }

    private StringBuilder WriteValueDescriptions(StringBuilder valueWriter)
    {
        foreach (ICanFdMessage message in this.CanFdFile.Messages)
        {
            foreach (ICanFdSignal signal in message.Signals.Where(s => s.ValueDescriptions.Any()))
            {
                // Each entry is cast to ICanValueDescription and written with its ToString, and
                // the entries are joined with spaces.
                _ = valueWriter.AppendLine($"{ValueDescriptionMarker}{message.MessageId} {signal.SignalName} {string.Join(" ", signal.ValueDescriptions.Select(v => ((ICanValueDescription)v).ToString()))};");
            }
        }

        return valueWriter;
    }

    private StringBuilder WriteComments(StringBuilder commentWriter)
    {
        // Null or empty file-level comments are skipped.
        foreach (string comment in this.CanFdFile.Comments.Where(c => !string.IsNullOrEmpty(c)))
        {
            _ = commentWriter.AppendLine("CM_ \"" + comment + "\";");
        }

        foreach (ICanNode node in this.CanFdFile.Nodes.Where(n => !string.IsNullOrEmpty(n.Comment)))
        {
            // The node marker with its trailing colon removed serves as the node keyword in the
            // comment line.
            _ = commentWriter.AppendLine(CommentMarker + NodeMarker.TrimEnd(':') + " " + node.Name + " \"" + node.Comment + "\";");
        }

        foreach (ICanFdMessage message in this.CanFdFile.Messages)
        {
            if (!string.IsNullOrEmpty(message.Comment))
            {
                _ = commentWriter.AppendLine($"{CommentMarker}{MessageMarker}{message.MessageId} \"{message.Comment}\";");
            }

            foreach (ICanFdSignal sig in message.Signals.Where(s => !string.IsNullOrEmpty(s.Comment)))
            {
                _ = commentWriter.AppendLine($"{CommentMarker}{SignalMarker}{message.MessageId} {sig.SignalName} \"{sig.Comment}\";");
            }
        }

        foreach (ICanEnvironmentVariable variable in this.CanFdFile.EnvironmentVariables.Where(e => !string.IsNullOrEmpty(e.Comment)))
        {
            // This keyword is written literally, followed by two spaces.
            _ = commentWriter.AppendLine("CM_ EV_  " + variable.Name + " \"" + variable.Comment + "\";");
        }

        return commentWriter;
    }

    private void ApplyCanFdAttributes()
    {
        // Plain CAN files get none of these definitions or per-message values.
        if (!this.CanFdFile.IsCanFd)
        {
            return;
        }

        // Each addition is guarded by name, so definitions already present or added by an earlier
        // save are not duplicated.
        if (!this.CanFdFile.MessageAttributes.Any(a => string.Equals(a.Name, "CANFD_BRS")))
        {
            this.CanFdFile.MessageAttributes.Add(new CanAttribute("CANFD_BRS", AttributeTypeEnum, new[] { "0", "1" }) { Default = "1" });
        }

        if (!this.CanFdFile.Attributes.Any(a => string.Equals(a.Name, "BusType")))
        {
            // The network-level BusType value is "CAN FD", and it is written quoted because its
            // type is string.
            this.CanFdFile.Attributes.Add(new CanAttribute("BusType", AttributeTypeString, new[] { string.Empty }) { Default = string.Empty, Value = "CAN FD" });
        }

        if (!this.CanFdFile.MessageAttributes.Any(a => string.Equals(a.Name, "VFrameFormat")))
        {
            // The enum definition lists all 16 names, with StandardCAN as its default.
            this.CanFdFile.MessageAttributes.Add(new CanAttribute("VFrameFormat", AttributeTypeEnum, this.frameTypes.Select(f => f ?? string.Empty).ToArray()) { Default = this.frameTypes[0] });
        }

        foreach (ICanFdMessage canMessage in this.CanFdFile.Messages)
        {
            // A message with a null list gets an empty one so that its frame format can be added.
            if (canMessage.Attributes == null)
            {
                canMessage.Attributes = new List<ICanAttribute>();
            }

            // A frame format the message already has is kept as it is.
            if (canMessage.Attributes.Any(a => string.Equals(a.Name, "VFrameFormat")))
            {
                continue;
            }

            // The early return means IsCanFd is true here, so the name always ends in _FD. An
            // extended message gives ExtendedCAN_FD, index 15, which is written as "15".
            string frameTypeName = (canMessage.IsExtended ? "Extended" : "Standard") + "CAN" + (this.CanFdFile.IsCanFd ? "_FD" : string.Empty);
            string frameTypeValue = $"{this.frameTypes.IndexOf(frameTypeName)}";
            // Only Value is written in value lines, so the definition list here is a placeholder.
            canMessage.Attributes.Add(new CanAttribute("VFrameFormat", AttributeTypeEnum, new[] { string.Empty }) { Value = frameTypeValue });
        }
    }

    private StringBuilder GenerateDbcFile()
    {
        var sb = new StringBuilder();

        // Create file headers for VERSION, newsymbols,
        // bit timing, nodes, and value tables
        sb = this.WriteHeader(sb);
        sb = this.WriteNodes(sb);
        sb = this.WriteValueTables(sb);
        sb = this.WriteMessages(sb);
        sb = this.WriteComments(sb);
        // Sections before this one see the model as it was given, because only attribute writing
        // adds to it.
        sb = this.WriteAttributes(sb);
        sb = this.WriteSignalValueTypes(sb);
        sb = this.WriteValueDescriptions(sb);

        return sb;
    }

    /// <inheritdoc/>
    public void Save(string filename)
    {
        // GetDirectoryName returns null for a root path, and the null is turned into an empty
        // string below.
        this.Filename = filename;
        // A bare file name has an empty directory part, and no directory is created for it.
        string path = Path.GetDirectoryName(filename) ?? string.Empty;
        if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
        {
            _ = Directory.CreateDirectory(path);
        }

        StringBuilder sb = this.GenerateDbcFile();
        // The DBC file actually uses a CP-1252 character set.
        File.WriteAllText(this.Filename, sb.ToString(), Encoding.GetEncoding(1252));
    }

    /// <inheritdoc/>
    public string Save(MemoryStream memoryStream)
    {
        using TextWriter sw = new StreamWriter(memoryStream, Encoding.GetEncoding(1252));
        // Text is written from the stream's current position, and disposing the writer at the end
        // of the method also closes the stream.
        StringBuilder sb = this.GenerateDbcFile();
        sw.Write(sb.ToString());
        // The writer buffers its output, so it must be flushed before ToArray reads the bytes.
        sw.Flush();

        // Bytes are written and read back as code page 1252.
        return Encoding.GetEncoding(1252).GetString(memoryStream.ToArray());
    }

    /// <summary>
    /// Builds the value part of a definition line. Enum values are quoted and joined with commas,
    /// for example "0","1". String types give an empty part. Other types are joined with spaces and
    /// left unquoted, so a range of 0 and 255 gives "0 255".
    /// </summary>
    internal static string ToAttributeDefinitionValues(ICanAttribute attribute)
    {
        string separator = " ";
        string delimiter = string.Empty;
        if (string.Equals(attribute.ValueType, AttributeTypeEnum))
        {
            separator = ",";
            delimiter = "\"";
        }

        return string.Equals(attribute.ValueType, AttributeTypeString)
            ? string.Empty
            : string.Join(separator, attribute.DefinitionValues.Select(v => delimiter + v + delimiter));
    }
    #endregion Methods
}
