using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.FileRoutines.Can_Fd_Files
{
   #region CanFdDbcFileReader Class
   /// <summary>
   /// Contains the methods for reading the contents of a CAN FD Database Container file.
   /// </summary>
   public class CanFdDbcFileReader : CanFdDbcFileBase
   {
      #region Private Members
      private byte[] filedata = null;
      #endregion

      #region Constructor
      /// <summary>
      /// A <see cref="CanFdDbcFileReader"/> constructor.
      /// </summary>
      /// <param name="pathOfFileToLoad">The full path of the file to be loaded.</param>
      public CanFdDbcFileReader(string pathOfFileToLoad)
      {
         // Create a new CANFD file
         CanFdFile = new CanFdFile();
         // Set the filename
         Filename = File.Exists(pathOfFileToLoad) ? pathOfFileToLoad : string.Empty;
      }

      /// <summary>
      /// A <see cref="CanFdDbcFileReader"/> constructor.
      /// </summary>
      /// <param name="data">The raw data of the file</param>
      public CanFdDbcFileReader(byte[] data)
      {
         // Create a new CANFD file
         CanFdFile = new CanFdFile();
         // The bytes are copied so later changes to the caller's array do not affect the parse.
         filedata = new byte[data.Length];
         Array.Copy(data, filedata, data.Length);
      }
      #endregion

      #region Public Methods

      /// <summary>
      /// Opens the dbc file or raw data specified.
      /// </summary>
      /// <returns>An ICanFdFile.</returns>
      public ICanFdFile Load()
      {
         // The path constructor leaves Filename empty when the file does not exist, so with no
         // bytes either there is nothing to load.
         if (string.IsNullOrEmpty(Filename) && filedata == null) return null;
         if (filedata == null)
            return Load(File.ReadAllLines(Filename, Encoding.GetEncoding(1252)));
         else
         {
            // Load the raw data into a string array
            var raw = new List<string>();
            using (var ms = new MemoryStream(filedata))
            {
               // Byte input is decoded as code page 1252, like file input, unless a byte order
               // mark says otherwise.
               using (TextReader tr = new StreamReader(ms, Encoding.GetEncoding(1252)))
               {
                  string line;
                  while ((line = tr.ReadLine()) != null)
                     raw.Add(line);
               }
            }
            // Set the filedata to null to free memory
            filedata = null;
            // Process the array
            return Load(raw.ToArray());
         }
      }

      /// <summary>
      /// Processes the lines of the dbc file.
      /// </summary>
      /// <returns>An ICanFdFile.</returns>
      private ICanFdFile Load(string[] rawData)
      {
         var multilinecomment = string.Empty;  // will hold multiline comments
         var placeholderCount = 1;             // needed if a signal/message does not have a name
         var isInNsBlock = false;

         // The message currently being read
         ICanFdMessage workingOnMessage = null;

         // Iterate through each input line of the data
         foreach (var l in rawData)
         {
            // Only leading whitespace is removed, so markers are matched from the start of
            // indented lines.
            var line = l.TrimStart();

            // Lines inside the NS_ symbol list can start with keywords such as BA_. This flag
            // stops them being read as attribute values until a blank line or a new message ends
            // the block.
            if (line.StartsWith("NS_")) isInNsBlock = true;
            // Zero length
            if (string.IsNullOrEmpty(line))
            {
               // If we have a current Message then store it
               if (workingOnMessage != null)
                  CanFdFile.Messages.Add(workingOnMessage);
               // A blank line closes the current message. Signal lines that follow it, before the
               // next BO_, have no message and are not kept.
               workingOnMessage = null;
               isInNsBlock = false;

            }
            else
            {
               // Continuation of a multiple line comment
               if (!string.IsNullOrEmpty(multilinecomment))
               {
                  // The line was trimmed, so one leading space is put back when the raw line began
                  // with one. This keeps indented text in the comment readable.
                  multilinecomment = string.Concat(multilinecomment, Environment.NewLine, (l.StartsWith(" ") ? " " : string.Empty), line);

                  if (multilinecomment.EndsWith("\";"))
                  {
                     ParseComment(multilinecomment);
                     multilinecomment = string.Empty;
                     // The finished comment line must not also be tested against the other markers
                     // below.
                     continue;
                  }
               }

               // Single or first line of multiple line comment
               if (line.StartsWith(CommentMarker))
               {
                  if (line.EndsWith("\";")) ParseComment(line);
                  else multilinecomment = line;
               }
               else
               {
                  // Attribute line
                  if (line.StartsWith(AttributeValueMarker.TrimEnd()) && !isInNsBlock) ParseAttribute(line);

                  // Value description line
                  if (line.StartsWith(ValueDescriptionMarker)) ParseSignalValueDescriptions(line);

                  // Nodes line
                  if (line.StartsWith(NodeMarker) && !string.Equals(line.Trim(), NodeMarker.Trim()))
                     CanFdFile.Nodes = ParseNodes(line);

                  // Value table line
                  if (line.StartsWith(ValueTableMarker) && !string.Equals(line.Trim(), ValueTableMarker.Trim()))
                     CanFdFile.ValueTables.Add(ParseValueTable(line));

                  // Message line
                  if (line.StartsWith(MessageMarker))
                  {
                     // A new BO_ line also closes the previous message, so messages not separated
                     // by blank lines are still stored.
                     if (workingOnMessage != null)
                     {
                        CanFdFile.Messages.Add(workingOnMessage);
                        workingOnMessage = null;
                        isInNsBlock = false;
                     }
                     workingOnMessage = ParseCanFdMessage(line);
                     // If the message does not have a name, use a place holder instead
                     if (string.IsNullOrEmpty(workingOnMessage.MessageName)) workingOnMessage.MessageName = string.Format("Placeholder_{0:X4}", placeholderCount++);
                  }

                  // SignalValueType line
                  if (line.StartsWith(SignalValueType)) ParseSignalValueType(line);

                  // Signals are only attached to the open message. SG_ lines with no open message
                  // are ignored.
                  if (workingOnMessage != null)
                  {
                     // Signal line
                     if (line.StartsWith(SignalMarker))
                     {
                        ICanFdSignal signal = ParseCanFdSignal(line);
                        // If the signal does not have a name, use a place holder instead
                        if (string.IsNullOrEmpty(signal.SignalName)) signal.SignalName = string.Format("Placeholder_{0:X4}", placeholderCount++);
                        workingOnMessage.Signals.Add(signal);
                     }
                  }
               }
            }
         }

         // Store the last message if the data did not end with an empty line
         if (workingOnMessage != null)
            CanFdFile.Messages.Add(workingOnMessage);

         // This is evaluated after all lines are read because the BusType attribute may appear
         // anywhere. The value comes from the joined file attribute, so "CAN FD" keeps its space.
         CanFdFile.IsCanFd = CanFdFile.Attributes.Any(a => string.Equals(a.Name, "BusType") && string.Equals(a.Value, "CAN FD"));

         return CanFdFile;
      }

      /// <summary>
      /// Parses all the nodes within a given string and adds them to a 
      /// list of nodes.
      /// </summary>
      /// <param name="text">The nodes text taken from the dbc file.</param>
      private static IList<ICanNode> ParseNodes(string text)
      {
         // Create a list of nodes
         var nodes = new List<ICanNode>(from n in text.Split(' ').Skip(1) select new CanNode(n));

         // Return the list of nodes
         return nodes;
      }

      /// <summary>
      /// Parses a value table statement.
      /// </summary>
      /// <param name="text">The value table text taken from the dbc file.</param>
      private ICanValueTable ParseValueTable(string text)
      {
         var parts = text.Split('"');
         var first = parts[0].Split(' ');

         // If the line contains a value, include it.
         double possibleFirstValue;
         // For 'VAL_TABLE_ Gear 0 "P" ...' the prefix splits into [VAL_TABLE_, Gear, 0, ""], so
         // first[1] is the table name and first[2] is the first value.
         var hasFirstValue = double.TryParse(first[2].Trim(), out possibleFirstValue);

         // Add the value definitions
         var valDefs = new List<ICanValueDescription>();
         if (hasFirstValue) valDefs.Add(new CanValueDescription(possibleFirstValue, parts[1]));

         // The bound drops a trailing odd element so that i + 1 is always in range. For example,
         // 'VAL_TABLE_ T 0 "a" 1 "b" ;' splits on quotes into 5 parts, so the bound is 4 and only
         // the pair (2,3) is read. The trailing ";" at index 4 is skipped.
         for (var i = 2; i < parts.Length - parts.Length % 2; i += 2)
            valDefs.Add(new CanValueDescription(double.Parse(parts[i].Trim()), parts[i + 1]));

         // Create and return a Signal Enum
         return new CanValueTable(first[1], valDefs);
      }

      /// <summary>
      /// Parses a message statement.
      /// </summary>
      /// <param name="text">The message text taken from the dbc file.</param>
      private ICanFdMessage ParseCanFdMessage(string text)
      {
         // Create a CAN message
         var message = new CanFdMessage();
         uint messageSize;

         text = text.TrimStart();

         // 'BO_'
         var i = text.IndexOf(' ');
         text = text.Substring(i).TrimStart();

         // '256'
         i = text.IndexOf(' ');
         (message.IsExtended, message.MessageId) = GetMessageIdAndExtended(text.Substring(0, i));
         text = text.Substring(i).TrimStart();

         // 'Engine_01:'
         i = text.LastIndexOf(':');
         // Now removed the interim space between name and ':' (DBC state that there is no space, but sames file have it)
         message.MessageName = ValidateCIdentifier(text.Substring(0, i).TrimEnd(' '));
         text = text.Substring(i).TrimStart(new[] { ':', ' ' });

         // '12'
         i = text.IndexOf(' ');
         // The size stays at its default when it is not a number.
         if (uint.TryParse(text.Substring(0, i), out messageSize)) message.MessageSize = messageSize;
         text = text.Substring(i).TrimStart();

         // 'Vector_XXX'
         message.Transmitter = text;

         // Private settings
         message.Signals = new List<ICanFdSignal>();
         return message;
      }

      /// <summary>
      /// Parses a signal statement.
      /// </summary>
      /// <param name="text">The signal text taken from the dbc file.</param>
      private ICanFdSignal ParseCanFdSignal(string text)
      {
         // Create a CAN signal
         var signal = new CanFdSignal();
         uint ns;
         double d;

         // Determines if signal is a multiplexed signal or not
         text = text.TrimStart();

         // '__'
         var i = text.IndexOf(' ');
         text = text.Substring(i).TrimStart();

         // __:'
         i = text.IndexOf(':');

         // Text before ':' holds the signal name and, optionally, a multiplexer indicator. For
         // example, "Speed m3" gives name Speed, indicator "m" and switch value 3. A plain "M"
         // marks the multiplexer signal itself.
         var out0 = text.Substring(0, i).TrimEnd(' ');

         var lastSpace = out0.LastIndexOf(' ');
         if (lastSpace > -1)
         {
            var isMultiplex = false;

            // Assign the indicator so we can save it as is
            var indicator = out0.Substring(lastSpace).Trim();
            if (string.Equals(indicator, "M"))
            {
               signal.MultiplexerIndicator = "M";
               isMultiplex = true;
            }
            else
            {
               int sw;
               if (indicator.StartsWith("m") && int.TryParse(indicator.Substring(1), out sw))
               {
                  signal.MultiplexerIndicator = "m";
                  signal.MultiplexerSwitchValue = (uint)sw;
                  isMultiplex = true;
               }
               else signal.MultiplexerIndicator = " ";
            }

            // Set whether or not this signal is a multiplex signal or not
            signal.SignalName = isMultiplex ? out0.Substring(0, lastSpace).Trim() : out0;
         }
         else
         {
            signal.MultiplexerIndicator = " ";
            signal.SignalName = out0;
         }

         signal.SignalName = ValidateCIdentifier(signal.SignalName);

         text = text.Substring(i).TrimStart(new[] { ':', ' ' });

         //'0'
         i = text.IndexOf('|');
         // For " 0|8@1+ (0.1,0) [0|250] "km/h" ECU", the result is start bit 0, size 8, byte order
         // '1', unsigned, factor 0.1, offset 0, range 0 to 250, unit km/h and receiver ECU. Fields
         // that fail to parse keep their defaults.
         if (uint.TryParse(text.Substring(0, i), out ns)) signal.StartBit = ns;
         text = text.Substring(i + 1);

         // '8'
         i = text.IndexOf('@');
         if (uint.TryParse(text.Substring(0, i), out ns)) signal.SignalSize = ns;
         text = text.Substring(i + 1);

         // '1'
         signal.ByteOrder = text[0] == '1' ? ByteOrder.IntelMotorola : ByteOrder.MotorolaIntel;

         // '+'
         signal.ValueType = text[1] == '+' ? DataFormat.UnsignedInteger : DataFormat.SignedInteger;

         // ' (1,0)'
         text = text.Substring(2).TrimStart(new[] { ' ', '(' });
         i = text.IndexOf(',');
         // Factor and offset are parsed with the invariant culture, so '.' is always the decimal
         // separator.
         if (double.TryParse(text.Substring(0, i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) signal.Factor = d;
         text = text.Substring(i + 1);

         i = text.IndexOf(')');
         if (double.TryParse(text.Substring(0, i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) signal.Offset = d;

         // ' [0|0]'
         i = text.IndexOf('[');
         text = text.Substring(i + 1);
         i = text.IndexOf('|');
         if (double.TryParse(text.Substring(0, i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) signal.Minimum = d;
         text = text.Substring(i + 1);

         i = text.IndexOf(']');
         if (double.TryParse(text.Substring(0, i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) signal.Maximum = d;

         // ' "km/h"'
         text = text.Substring(i + 1).TrimStart(new[] { ' ', '"' });
         // Leading quotes were trimmed, so LastIndexOf finds the closing quote. With an empty unit
         // no quote remains, i is -1, and the receiver is taken from the whole remainder.
         i = text.LastIndexOf('"');
         signal.Unit = i < 1 ? string.Empty : text.Substring(0, i);

         // 'Vector__XXX'
         text = text.Substring(i + 1).Trim();
         signal.Receiver = text;

         // Return the CAN signal
         return signal;
      }

      /// <summary>
      /// Parses a comment and assigns it to the correct parent element within the DBC file.
      /// </summary>
      /// <param name="text">The comment line.</param>
      private void ParseComment(string text)
      {
         // Empty entries are removed, so parts[1] is always the comment text, even when the text
         // starts right after the quote.
         var parts = text.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
         var values = parts[0].Split(new[] { ' ' });

         // No extra values was supplied, 
         // therefore File comment.
         if (values.Length == 1 || string.IsNullOrEmpty(values[1]))
         {
            CanFdFile.Comments.Add(parts[1]);
            return;
         }

         // Comment is for a node
         if (string.Equals(values[1], ObjectTypeNode))
         {
            // Find the node that matches the name
            var node = CanFdFile.Nodes.FirstOrDefault(n => string.Equals(n.Name, values[2], StringComparison.InvariantCultureIgnoreCase));
            if (node != null) node.Comment = parts[1];
         }
         // Comment is for a message
         else
         {
            var isSignalObj = string.Equals(values[1], ObjectTypeSignal);
            // Only BO_ and SG_ comments are applied. Lookups only search messages already added to
            // the file, so a comment for the still-open message is not found.
            if (!string.Equals(values[1], MessageMarker.Trim()) && !isSignalObj)
               return;

            // Find the message
            var (isExtended, messageId) = GetMessageIdAndExtended(values[2]);
            var message = CanFdFile.Messages.FirstOrDefault(m => m.MessageId == messageId && m.IsExtended == isExtended);
            if (message == null)
               return;

            if (!isSignalObj) message.Comment = parts[1];
            else
            {
               // Find the signal
               var signal = message.Signals.FirstOrDefault(s => string.Equals(s.SignalName, values[3]));
               if (signal == null)
                  return;

               // Store the signal comment
               signal.Comment = parts[1];
            }
         }
      }

      /// <summary>
      /// Parses a signal value type and assigns it to the correct signal.
      /// </summary>
      /// <param name="text">The signal value type line.</param>
      private void ParseSignalValueType(string text)
      {
         // Split the table
         var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

         // No extra values was supplied, 
         // therefore rubbish line.
         if (parts.Length == 1) return;

         var (isExtended, messageId) = GetMessageIdAndExtended(parts[1]);

         var message = CanFdFile.Messages.FirstOrDefault(m => m.MessageId == messageId && m.IsExtended == isExtended);
         var signal = message?.Signals.FirstOrDefault(s => string.Equals(s.SignalName, parts[2], StringComparison.InvariantCultureIgnoreCase));
         if (signal == null) return;

         // Set the data format
         parts[4] = parts[4].Trim(new[] { ';' });
         // For 'SIG_VALTYPE_ 256 Sig : 1;' the tokens are SIG_VALTYPE_, 256, Sig, :, 1, so the
         // type code is at index 4. 1 means float, 2 means double, and anything else maps to
         // BigEndian.
         signal.ValueType = string.Equals(parts[4], "1") ? DataFormat.IEEEFloat : string.Equals(parts[4], "2") ? DataFormat.IEEEDouble : DataFormat.BigEndian;
      }

      /// <summary>
      /// Parses the Signal Value Descriptions and assigns them to the correct 
      /// signal.
      /// </summary>
      /// <param name="text">The value descriptions text.</param>
      private void ParseSignalValueDescriptions(string text)
      {
         // Split on the value quotes
         var parts = text.Split(new[] { '"' });
         var tableParts = parts[0].Split(' ');

         // if no initial value is provided then exit
         double firstValue;
         // For 'VAL_ 256 Sig 0 "Off" 1 "On" ;' the space-split prefix is [VAL_, 256, Sig, 0, ""],
         // so index 3 holds the first value. Without it, the line is ignored.
         if (!double.TryParse(tableParts[3].Trim(), out firstValue)) return;

         // Create a list of value definitions
         var values = new List<ICanValueDescription> { new CanValueDescription(firstValue, parts[1]) };

         // Same pairing rule as for value tables: odd-indexed parts are descriptions, even-indexed
         // parts hold the value before them, and a trailing ";" part is left out by the bound.
         for (var i = 2; i < parts.Length - parts.Length % 2; i += 2)
            values.Add(new CanValueDescription(double.Parse(parts[i].Trim()), parts[i + 1]));

         // Find the corresponding Signal
         var (isExtended, messageId) = GetMessageIdAndExtended(tableParts[1]);
         var message = CanFdFile.Messages.FirstOrDefault(m => m.MessageId == messageId && m.IsExtended == isExtended);
         var signal = message?.Signals.FirstOrDefault(s => string.Equals(s.SignalName, tableParts[2], StringComparison.InvariantCultureIgnoreCase));

         // Found it?
         if (signal == null) return;

         // Store the associated values for this signal
         values.ForEach(v => signal.ValueDescriptions.Add(v));
      }

      /// <summary>
      /// Parses an attribute assigns it to the respective attribute collection.
      /// </summary>
      /// <param name="text">The attribute line.</param>
      private void ParseAttribute(string text)
      {
         var objectTypes = new[] { ObjectTypeNode, ObjectTypeMessage, ObjectTypeSignal, ObjectTypeEnvironmentVariable };
         string[] parts = null;

         // [ENUM] Handler for attributes with an ENUM - They have spaces contained within and need to be parsed first
         if (text.Contains(" ENUM "))
         {
            // ENUM value lists can contain spaces, so the text is split at " ENUM " first. For
            // example, 'BA_DEF_ BO_ "VFrameFormat" ENUM "Std","Ext";' becomes [BA_DEF_, BO_,
            // "VFrameFormat", ENUM, "Std","Ext";].
            var tempParts = text.Split(new[] { " ENUM " }, StringSplitOptions.RemoveEmptyEntries);
            if (tempParts.Length > 1)
            {
               parts = tempParts[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
               Array.Resize(ref parts, parts.Length + 2);
               parts[parts.Length - 2] = AttributeTypeEnum;
               parts[parts.Length - 1] = tempParts[1];
            }
         }

         if (parts == null)
         {
            // Split the table
            parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
         }

         switch (parts[0])
         {
            // Attribute Definition
            case AttributeDefinitionMarker:
               //' BU_ VFrameFormat 
               //' BO_ VFrameFormat 
               //' SG_ VFrameFormat 
               //' EV_ VFrameFormat 
               //' U_  VFrameFormat
               {
                  // Adjust for the object type, if one was supplied
                  var index = objectTypes.Contains(parts[1]) ? 1 : 0;
                  var objectType = index == 1 ? parts[index] : string.Empty;
                  var name = parts[index + 1].Trim('"');
                  var valueType = parts[index + 2];
                  // A STRING definition gets one empty value, an ENUM gets its comma-separated
                  // names without quotes, and any other type gets a minimum and a maximum.
                  var definitionValues = string.Equals(valueType.TrimEnd(';'), AttributeTypeString)
                     ? new[] { string.Empty }
                     : string.Equals(valueType, AttributeTypeEnum)
                        ? parts[index + 3].Split(',').Select(e => e.Trim(';').Replace("\"", "").Trim()).ToArray()
                        : new[] { parts[index + 3], parts[index + 4].Trim(';') };
                  GetAttributeList(objectType).Add(new CanAttribute(name, valueType, definitionValues));
                  return;
               }

            // Attribute Default
            case AttributeDefaultMarker:
               //' VFrameFormat "StandardCAN_ExtendedCAN"
               var d = FindAttributes(parts[1].Trim('"'));
               // The default is applied to every definition with that name across all object
               // lists.
               foreach (var i in d) i.Default = parts[2].Trim(';').Trim('"');
               return;

            // Attribute Value
            case AttributeValueMarker:
               //'BA_ "BusType" "MS_CAN"
               //'BA_ "VFrameFormat" BO_ 256 2
               //'BA_ "FuelLevel" SG_ 768 FuelLevel_1 32050000;
               //'BA_ "ECU" EnvVarData "SomeEnvVarData" "VFrameFormat" BO_ 256 2
               var attributeName = parts[1].Trim('"');

               switch (parts[2])
               {
                  case ObjectTypeNode:
                     //'BA_ "Attribute_BA_Node" BU_ BQ_RE "MyData";
                     {
                        var nodeName = parts[3];
                        var node = CanFdFile.Nodes.FirstOrDefault(n => string.Equals(n.Name, nodeName));
                        if (node == null) return;
                        AssignAttribute(ref node, CanFdFile.NodeAttributes, attributeName, parts[4]);
                        return;
                     }
                  case ObjectTypeMessage:
                     //'BA_ "Attribute_BA_Message" BO_ 1625 "Lala";
                     {
                        // Non-numeric message ids are skipped before the lookup.
                        if (!uint.TryParse(parts[3], out var id)) return;
                        var (isExtended, messageId) = GetMessageIdAndExtended(parts[3]);
                        var message = CanFdFile.Messages.FirstOrDefault(m => m.MessageId == messageId && m.IsExtended == isExtended);
                        if (message == null) return;
                        AssignAttribute(ref message, CanFdFile.MessageAttributes, attributeName, parts[4]);
                        return;
                     }
                  case ObjectTypeSignal:
                     //'BA_ "Attribute_BA_Signal" SG_ 1625 C_F_ThroTrqPc_No10 "Value1";
                     {
                        if (!uint.TryParse(parts[3], out var id)) return;
                        var (isExtended, messageId) = GetMessageIdAndExtended(parts[3]);
                        var message = CanFdFile.Messages.FirstOrDefault(m => m.MessageId == messageId && m.IsExtended == isExtended);
                        if (message == null) return;
                        var signalName = parts[4];
                        var signal = message.Signals.FirstOrDefault(s => string.Equals(s.SignalName, signalName));
                        if (signal == null) return;
                        AssignAttribute(ref signal, CanFdFile.SignalAttributes, attributeName, parts[5]);
                        return;
                     }
                  case ObjectTypeEnvironmentVariable:
                     //'BA_ "Attribute_BA_EnvVariable" EV_ HW_X "Temp";
                     {
                        var environmentVariableName = parts[3];
                        var environmentVariable = CanFdFile.EnvironmentVariables.FirstOrDefault(e => string.Equals(e.Name, environmentVariableName));
                        if (environmentVariable == null) return;
                        AssignAttribute(ref environmentVariable, CanFdFile.EnvironmentVariableAttributes, attributeName, parts[4]);
                        return;
                     }
                  default:
                     // File
                     var value = string.Join(" ", parts.Skip(2));
                     AssignAttribute(ref CanFdFile, CanFdFile.Attributes, attributeName, value);
                     return;
               }

            default:
               return;
         }
      }

      private (bool IsExtended, uint MessageId) GetMessageIdAndExtended(string value)
      {
         var isExtended = false;
         if (uint.TryParse(value, out var messageId))
         {
            // An identifier at or above 0x80000000 has its top bit set, which marks an extended
            // frame; the bit is stripped to leave the plain identifier. For example, 2147484416
            // (0x80000300) gives extended = true and id 768. A value that is not a number gives id
            // 0, not extended.
            isExtended = messageId >= 0x80000000;
            if (isExtended) messageId -= 0x80000000;
         }

         return (isExtended, messageId);
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// Assigns a new attribute to the given attribute collection
      /// </summary>
      /// <param name="owner">The owner of the attributes</param>
      /// <param name="defaultsList">The collection that contains the default attributes</param>
      /// <param name="attributeName">The name of the attribute to save</param>
      /// <param name="attributeValue">The value of the attribute to save</param>
      internal static void AssignAttribute<T>(ref T owner, IList<ICanAttribute> defaultsList, string attributeName, string attributeValue) where T : ICanAttributeList
      {
         // Remove the trailing semi colon and double-quotes from the attribute value
         attributeValue = attributeValue.Trim(';').Trim('"');

         // Ensure that the attributes list has been initialized
         if (owner.Attributes == null) owner.Attributes = new List<ICanAttribute>();

         // Find the attribute
         var mine = owner.Attributes.FirstOrDefault((a) => string.Equals(a.Name, attributeName));

         // Haven't yet got this attribute on the owner so create it
         if (mine == null)
         {
            // Find the defaults
            var defaults = defaultsList.FirstOrDefault(a => string.Equals(a.Name, attributeName));
            // A value for an attribute with no BA_DEF_ definition is dropped. Definitions must
            // therefore come before their values in the file.
            if (defaults == null) return;

            // Copy the defaults and embed the value
            var valueType = defaults.ValueType;
            var definitions = defaults.DefinitionValues.ToArray();
            var def = defaults.Default;

            // Create a new attribute
            mine = new CanAttribute(attributeName, valueType, definitions) { Default = def, Value = attributeValue };

            // Add it to the owner
            owner.Attributes.Add(mine);
         }
         // Attribute exists so update the value
         else
         {
            mine.Value = attributeValue;
         }
      }

      private IList<ICanAttribute> GetAttributeList(string objectType)
      {
         switch (objectType)
         {
            case ObjectTypeNode:
               return CanFdFile.NodeAttributes;
            case ObjectTypeMessage:
               return CanFdFile.MessageAttributes;
            case ObjectTypeSignal:
               return CanFdFile.SignalAttributes;
            case ObjectTypeEnvironmentVariable:
               return CanFdFile.EnvironmentVariableAttributes;
            default:
               return CanFdFile.Attributes;
         }
      }

      private IEnumerable<ICanAttribute> FindAttributes(string name)
      {
         // Union removes duplicates, so an attribute present in two lists is yielded once.
         var x = CanFdFile.Attributes.Where(a => string.Equals(a.Name, name))
                   .Union(CanFdFile.NodeAttributes.Where(a => string.Equals(a.Name, name)))
                   .Union(CanFdFile.MessageAttributes.Where(a => string.Equals(a.Name, name)))
                   .Union(CanFdFile.SignalAttributes.Where(a => string.Equals(a.Name, name)))
                   .Union(CanFdFile.EnvironmentVariableAttributes.Where(a => string.Equals(a.Name, name)));

         return x;
      }
      #endregion
   }
   #endregion
}
