/*
 * Reads and writes a 16384-byte EEPROM image that can come in either of two fixed binary layouts,
 * and always exposes it to the rest of the program in the newer layout. The constructor reads the
 * four signature bytes near the end of the image to pick the layout, then marshals the bytes into
 * a struct through StructureFunctions. An older-layout image is converted field by field into the
 * newer struct. The result is kept in eeprom and the detected signature in EepromSignature. On
 * save, GetDataAsByteList takes newer-layout bytes and, for an image read in the older layout,
 * converts them back so the caller gets bytes in the layout that was read. The nested structs
 * mirror the byte layout with Pack = 1 sequential marshalling, so field order and array sizes fix
 * every offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Setup.ViewModel;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Holds one parsed image. eeprom always has the newer layout whichever layout the bytes came
	/// in, and EepromSignature records which layout that was, so the write-back path can produce
	/// the same one.
	/// </summary>
	public class Model
	{
		#region Constants

		/// <summary>
		/// Width written into every gate converted from the older layout, because the older gate
		/// struct has no width field.
		/// </summary>
		private const float DefaultGateWidthMetres = 50.0f;
		internal const int VinMaskLength = 17;
		internal const int VinBarCodeMaskLength = 23;
		/// <summary>
		/// Sizes the 24-byte spare array that both converters allocate: Spare4 in the newer layout
		/// and Spare2 in the older one.
		/// </summary>
		internal const int EepromVinLength = 24;
		/// <summary>
		/// Signature value at or below which an image is treated as the older layout. It is also
		/// assumed outright when the byte count is not a whole image. The comparison is a signed
		/// int comparison.
		/// </summary>
		private const int V1EepromSignature = 16778752;
		#endregion

		#region Fields

		/// <summary>
		/// Not readonly, so its fields can be changed in place after construction.
		/// GetDataAsByteList does not read it; it works on the bytes it is given.
		/// </summary>
		internal EepromDefinition eeprom;
		/// <summary>
		/// Fixed after construction and read by GetDataAsByteList to choose the write-back layout.
		/// </summary>
		internal readonly int EepromSignature;
		#endregion

		#region Constructor

		/// <summary>
		/// data must not be null, since its Length is read first. An array of any other length
		/// skips the signature read and is parsed with the older-layout type.
		/// </summary>
		internal Model(byte[] data)
		{
			// The four bytes are stored into the union's byte fields and read back together as its
			// temp value.
			Union signature = default(Union);
			// Both layouts marshal to 16384 bytes, because their fields sum to exactly that with
			// Pack = 1. This check therefore only tests whether a whole image was supplied, not
			// which layout it is.
			if (data.Length == Marshal.SizeOf(typeof(EepromDefinition)))
			{
				// Offsets 16378 to 16381 are the Signature array in both layouts: the fields
				// before it take 16378 bytes, and the two-byte Checksum fills 16382 and 16383.
				// Byte 16378 goes into the field named as most significant and 16381 into the
				// least.
				signature.b3_MSB = data[16378];
				signature.b2 = data[16379];
				signature.b1 = data[16380];
				signature.b0_LSB = data[16381];
				EepromSignature = signature.temp;
			}
			else
			{
				EepromSignature = V1EepromSignature;
			}

			// Signatures up to and including V1EepromSignature select the older layout and larger
			// ones the newer. A temp value that comes out negative also falls into the older
			// branch.
			if (EepromSignature <= V1EepromSignature)
			{
				// The older layout is marshalled first and then copied into a newer-layout struct,
				// so eeprom has the same shape whichever branch runs.
				eeprom = ConvertEepromDefinitionV1ToEepromDefinition((EepromDefinitionV1)StructureFunctions.Create(data, typeof(EepromDefinitionV1)));
			}
			else
			{
				eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// data is expected to be a serialised newer-layout image. For an image read in the older
		/// layout, it is parsed, converted and serialised again, and a new list is returned.
		/// Otherwise the same list instance comes back unchanged.
		/// </summary>
		internal List<byte> GetDataAsByteList(List<byte> data)
		{
			if (EepromSignature <= V1EepromSignature)
			{
				// The bytes go through a struct rather than being copied raw because the gates sit
				// at different offsets in the two layouts. For example, ClearVisionTest is at 172
				// in the older layout but inside the gate block after ConfigurationData in the
				// newer one.
				EepromDefinition current = (EepromDefinition)StructureFunctions.Create(data.ToArray(), typeof(EepromDefinition));
				return new List<byte>(StructureFunctions.StructureToByteArray(ConvertEepromDefinitionToEepromDefinitionV1(current)));
			}
			return data;
		}

		/// <summary>
		/// Fields are matched by name, not by offset. Fields with no older counterpart keep the
		/// zero from default: ElevationMask, CentreLineTestDisplayNumericalResult and its display
		/// time.
		/// </summary>
		private EepromDefinition ConvertEepromDefinitionV1ToEepromDefinition(EepromDefinitionV1 oldEeprom)
		{
			EepromDefinition result = default(EepromDefinition);
			// Array fields are assigned by reference, so the result shares those arrays with
			// oldEeprom rather than holding copies.
			result.EepromVersionString = oldEeprom.EepromVersionString;
			result.EepromVersionDate = oldEeprom.EepromVersionDate;
			result.EepromVersionTime = oldEeprom.EepromVersionTime;
			result.CanBtr0 = oldEeprom.CanBtr0;
			result.CanBtr1 = oldEeprom.CanBtr1;
			result.Ssid = oldEeprom.Ssid;
			result.Phrase = oldEeprom.Phrase;
			result.Ip = oldEeprom.Ip;
			result.Port = oldEeprom.Port;
			result.ClearVisionTestTime = oldEeprom.ClearVisionTestTime;
			result.CentreLineTestDistance = oldEeprom.CentreLineTestDistance;
			result.CentreLineTestCheck1Distance = oldEeprom.CentreLineTestCheck1Distance;
			result.CentreLineTestCheck2Distance = oldEeprom.CentreLineTestCheck2Distance;
			result.CentreLineTestCheck3Distance = oldEeprom.CentreLineTestCheck3Distance;
			result.CentreLineTestCheck4Distance = oldEeprom.CentreLineTestCheck4Distance;
			result.CentreLineTestCheck5Distance = oldEeprom.CentreLineTestCheck5Distance;
			result.CentreLineTestCheck6Distance = oldEeprom.CentreLineTestCheck6Distance;
			result.CentreLineTestPreStartDistance = oldEeprom.CentreLineTestPreStartDistance;
			result.TestIgnition = oldEeprom.TestIgnition;
			result.OperatorNumber = oldEeprom.OperatorNumber;
			result.DhcpMode = oldEeprom.DhcpMode;
			result.WifiOptChar = oldEeprom.WifiOptChar;
			result.TestOrder = oldEeprom.TestOrder;
			result.MessageDisplayTime = oldEeprom.MessageDisplayTime;
			result.AlertDisplayTime = oldEeprom.AlertDisplayTime;
			result.ModuleId = oldEeprom.ModuleId;
			result.RfChannelNumber = oldEeprom.RfChannelNumber;
			result.SystemId = oldEeprom.SystemId;
			result.RadioRetryCount = oldEeprom.RadioRetryCount;
			result.CentreLineTestPreEndDistance = oldEeprom.CentreLineTestPreEndDistance;
			result.AbortTests = oldEeprom.AbortTests;
			result.RepeatTestsMessageDisplayTime = oldEeprom.RepeatTestsMessageDisplayTime;
			result.CalibrateBackDoorMessageDisplayTime = oldEeprom.CalibrateBackDoorMessageDisplayTime;
			result.PowerBackDoorCalibrationTimeout = oldEeprom.PowerBackDoorCalibrationTimeout;
			result.PowerBackDoorAbortCalibrationTimeout = oldEeprom.PowerBackDoorAbortCalibrationTimeout;
			result.CurrentLanguage = oldEeprom.CurrentLanguage;
			result.ManualIp = oldEeprom.ManualIp;
			result.ManualGateway = oldEeprom.ManualGateway;
			result.ManualNetMask = oldEeprom.ManualNetMask;
			result.LayoutStyle = oldEeprom.LayoutStyle;
			result.ConfigurationData = oldEeprom.ConfigurationData;

			// Each gate is passed by ref so the writes land in result's own nested fields. Passing
			// it by value would change only a temporary copy and leave the result's gate zero.
			CopyGate(oldEeprom.BrakeTestStartGate, ref result.BrakeTestStartGate);
			CopyGate(oldEeprom.BrakeTestEndGate, ref result.BrakeTestEndGate);
			CopyGate(oldEeprom.ClearVisionRightHandTest, ref result.ClearVisionRightHandTest);
			CopyGate(oldEeprom.CentrelineRightHandTest, ref result.CentrelineRightHandTest);
			CopyGate(oldEeprom.SpeedoTestRightHandStartGate, ref result.SpeedoTestRightHandStartGate);
			CopyGate(oldEeprom.SpeedoTestRightHandEndGate, ref result.SpeedoTestRightHandEndGate);
			CopyGate(oldEeprom.BrakeTestRightHandStartGate, ref result.BrakeTestRightHandStartGate);
			CopyGate(oldEeprom.BrakeTestRightHandEndGate, ref result.BrakeTestRightHandEndGate);
			CopyGate(oldEeprom.ClearVisionTest, ref result.ClearVisionTest);
			CopyGate(oldEeprom.CentreLineTest, ref result.CentreLineTest);
			CopyGate(oldEeprom.SpeedoTestStartGate, ref result.SpeedoTestStartGate);
			CopyGate(oldEeprom.SpeedoTestEndGate, ref result.SpeedoTestEndGate);

			result.VinEcuList = oldEeprom.VinEcuList;
			result.DriveTrainSelectionMessageDisplayTime = oldEeprom.DriveTrainSelectionMessageDisplayTime;
			result.Signature = oldEeprom.Signature;
			// Spare arrays are freshly zeroed rather than copied, so any bytes the older image
			// held in its spare areas are dropped. ConfigSpareOldTestOrder exists in both layouts
			// but is also reset here.
			result.ConfigSpareOldTestOrder = new byte[4];
			result.Spare1 = new byte[64];
			result.Spare2 = new byte[64];
			result.Spare3 = new byte[29];
			result.Spare4 = new byte[EepromVinLength];
			result.Spare5 = new byte[558];
			return result;
		}

		/// <summary>
		/// Reverse mapping used only on the write-back path. Gate widths, ElevationMask and the
		/// numerical-result fields have no place in the older layout and are dropped. A later read
		/// of the written image therefore gives every gate DefaultGateWidthMetres again.
		/// </summary>
		private EepromDefinitionV1 ConvertEepromDefinitionToEepromDefinitionV1(EepromDefinition eeprom)
		{
			EepromDefinitionV1 result = default(EepromDefinitionV1);
			result.EepromVersionString = eeprom.EepromVersionString;
			result.EepromVersionDate = eeprom.EepromVersionDate;
			result.EepromVersionTime = eeprom.EepromVersionTime;
			result.CanBtr0 = eeprom.CanBtr0;
			result.CanBtr1 = eeprom.CanBtr1;
			result.Ssid = eeprom.Ssid;
			result.Phrase = eeprom.Phrase;
			result.Ip = eeprom.Ip;
			result.Port = eeprom.Port;
			result.ClearVisionTestTime = eeprom.ClearVisionTestTime;
			result.CentreLineTestDistance = eeprom.CentreLineTestDistance;
			result.CentreLineTestCheck1Distance = eeprom.CentreLineTestCheck1Distance;
			result.CentreLineTestCheck2Distance = eeprom.CentreLineTestCheck2Distance;
			result.CentreLineTestCheck3Distance = eeprom.CentreLineTestCheck3Distance;
			result.CentreLineTestCheck4Distance = eeprom.CentreLineTestCheck4Distance;
			result.CentreLineTestCheck5Distance = eeprom.CentreLineTestCheck5Distance;
			result.CentreLineTestCheck6Distance = eeprom.CentreLineTestCheck6Distance;
			result.CentreLineTestPreStartDistance = eeprom.CentreLineTestPreStartDistance;
			result.TestIgnition = eeprom.TestIgnition;
			result.OperatorNumber = eeprom.OperatorNumber;
			result.DhcpMode = eeprom.DhcpMode;
			result.WifiOptChar = eeprom.WifiOptChar;
			result.TestOrder = eeprom.TestOrder;
			result.MessageDisplayTime = eeprom.MessageDisplayTime;
			result.AlertDisplayTime = eeprom.AlertDisplayTime;
			result.ModuleId = eeprom.ModuleId;
			result.RfChannelNumber = eeprom.RfChannelNumber;
			result.SystemId = eeprom.SystemId;
			result.RadioRetryCount = eeprom.RadioRetryCount;
			result.CentreLineTestPreEndDistance = eeprom.CentreLineTestPreEndDistance;
			result.AbortTests = eeprom.AbortTests;
			result.RepeatTestsMessageDisplayTime = eeprom.RepeatTestsMessageDisplayTime;
			result.CalibrateBackDoorMessageDisplayTime = eeprom.CalibrateBackDoorMessageDisplayTime;
			result.PowerBackDoorCalibrationTimeout = eeprom.PowerBackDoorCalibrationTimeout;
			result.PowerBackDoorAbortCalibrationTimeout = eeprom.PowerBackDoorAbortCalibrationTimeout;
			result.CurrentLanguage = eeprom.CurrentLanguage;
			result.ManualIp = eeprom.ManualIp;
			result.ManualGateway = eeprom.ManualGateway;
			result.ManualNetMask = eeprom.ManualNetMask;
			result.LayoutStyle = eeprom.LayoutStyle;
			result.ConfigurationData = eeprom.ConfigurationData;

			// Points are copied straight into result's nested gate fields by ref. CopyGate is not
			// used here because the older gate has no width to set.
			CopyVirtualGateDefinition(eeprom.BrakeTestStartGate.Point1, eeprom.BrakeTestStartGate.Point2, ref result.BrakeTestStartGate.Point1, ref result.BrakeTestStartGate.Point2);
			CopyVirtualGateDefinition(eeprom.BrakeTestEndGate.Point1, eeprom.BrakeTestEndGate.Point2, ref result.BrakeTestEndGate.Point1, ref result.BrakeTestEndGate.Point2);
			CopyVirtualGateDefinition(eeprom.ClearVisionRightHandTest.Point1, eeprom.ClearVisionRightHandTest.Point2, ref result.ClearVisionRightHandTest.Point1, ref result.ClearVisionRightHandTest.Point2);
			CopyVirtualGateDefinition(eeprom.CentrelineRightHandTest.Point1, eeprom.CentrelineRightHandTest.Point2, ref result.CentrelineRightHandTest.Point1, ref result.CentrelineRightHandTest.Point2);
			CopyVirtualGateDefinition(eeprom.SpeedoTestRightHandStartGate.Point1, eeprom.SpeedoTestRightHandStartGate.Point2, ref result.SpeedoTestRightHandStartGate.Point1, ref result.SpeedoTestRightHandStartGate.Point2);
			CopyVirtualGateDefinition(eeprom.SpeedoTestRightHandEndGate.Point1, eeprom.SpeedoTestRightHandEndGate.Point2, ref result.SpeedoTestRightHandEndGate.Point1, ref result.SpeedoTestRightHandEndGate.Point2);
			CopyVirtualGateDefinition(eeprom.BrakeTestRightHandStartGate.Point1, eeprom.BrakeTestRightHandStartGate.Point2, ref result.BrakeTestRightHandStartGate.Point1, ref result.BrakeTestRightHandStartGate.Point2);
			CopyVirtualGateDefinition(eeprom.BrakeTestRightHandEndGate.Point1, eeprom.BrakeTestRightHandEndGate.Point2, ref result.BrakeTestRightHandEndGate.Point1, ref result.BrakeTestRightHandEndGate.Point2);
			CopyVirtualGateDefinition(eeprom.ClearVisionTest.Point1, eeprom.ClearVisionTest.Point2, ref result.ClearVisionTest.Point1, ref result.ClearVisionTest.Point2);
			CopyVirtualGateDefinition(eeprom.CentreLineTest.Point1, eeprom.CentreLineTest.Point2, ref result.CentreLineTest.Point1, ref result.CentreLineTest.Point2);
			CopyVirtualGateDefinition(eeprom.SpeedoTestStartGate.Point1, eeprom.SpeedoTestStartGate.Point2, ref result.SpeedoTestStartGate.Point1, ref result.SpeedoTestStartGate.Point2);
			CopyVirtualGateDefinition(eeprom.SpeedoTestEndGate.Point1, eeprom.SpeedoTestEndGate.Point2, ref result.SpeedoTestEndGate.Point1, ref result.SpeedoTestEndGate.Point2);

			result.VinEcuList = eeprom.VinEcuList;
			result.DriveTrainSelectionMessageDisplayTime = eeprom.DriveTrainSelectionMessageDisplayTime;
			// Copying Signature back means the written image still selects the older layout on its
			// next read, unless Signature was changed on eeprom.
			result.Signature = eeprom.Signature;
			// These sizes (4, 29, 24 and 734) match the SizeConst values declared on
			// EepromDefinitionV1, so the marshaller receives arrays of the expected length.
			result.ConfigSpareOldTestOrder = new byte[4];
			result.Spare1 = new byte[29];
			result.Spare2 = new byte[EepromVinLength];
			result.Spare3 = new byte[734];
			return result;
		}

		// Copies an old-layout gate into a new-layout gate, which also gets the default gate width.
		private void CopyGate(VirtualGateDefinitionV1 source, ref VirtualGateDefinition destination)
		{
			// destination refers to a field inside the caller's struct, so both this call and the
			// width assignment change that struct directly.
			CopyVirtualGateDefinition(source.Point1, source.Point2, ref destination.Point1, ref destination.Point2);
			destination.GateWidthMetres = DefaultGateWidthMetres;
		}

		private void CopyVirtualGateDefinition(MapPointDefinition sourcePoint1, MapPointDefinition sourcePoint2, ref MapPointDefinition destinationPoint1, ref MapPointDefinition destinationPoint2)
		{
			// Values are copied by name, so the longitude-first declaration order of
			// MapPointDefinition does not matter here. Each point carries only these two doubles.
			destinationPoint1.LatitudeRadians = sourcePoint1.LatitudeRadians;
			destinationPoint1.LongitudeRadians = sourcePoint1.LongitudeRadians;
			destinationPoint2.LatitudeRadians = sourcePoint2.LatitudeRadians;
			destinationPoint2.LongitudeRadians = sourcePoint2.LongitudeRadians;
		}
		#endregion

		#region Public Types

		// Create a string that is Seventeen bytes long where we can freely access it regardless of the padding.
		// This helps with the padding in the EEPROM structure.
		// (Current firmware doesn't support strings longer than 16 characters plus a null terminator.)
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 17)]
		internal struct StringSeventeenBytes
		{
			/// <summary>
			/// The byte array is the only field, so the struct takes exactly SizeConst bytes inside
			/// its parent. The setter passes the same length to StringToByteArray so the size stays
			/// fixed.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
			private byte[] data;

			// This creates the property called Data that is accessible as a string.
			internal string Data
			{
				// Reads decode the stored bytes through StructureFunctions. Writes replace the
				// whole array with one built for length 17.
				get { return StructureFunctions.ByteArrayToString(data); }
				set { data = StructureFunctions.StringToByteArray(value, 17u, true); }
			}
		}

		/// <summary>
		/// Same wrapper at 64 bytes, but without an explicit StructLayout. As a C# struct it still
		/// defaults to sequential layout, so its size is the array's 64 bytes. Its setter passes
		/// false as the last argument, as the 32-byte wrapper does, while the 17- and 31-byte
		/// wrappers pass true.
		/// </summary>
		internal struct StringSixtyFourBytes
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			private byte[] data;

			internal string Data
			{
				get { return StructureFunctions.ByteArrayToString(data); }
				set { data = StructureFunctions.StringToByteArray(value, 64u, false); }
			}
		}

		/// <summary>
		/// 31-byte name field used by BroadcastRequestDefinition, ObdRequestDefinition and
		/// VehicleDefinition.
		/// </summary>
		internal struct StringThirtyOneBytes
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
			private byte[] data;

			internal string Data
			{
				get { return StructureFunctions.ByteArrayToString(data); }
				set { data = StructureFunctions.StringToByteArray(value, 31u, true); }
			}
		}

		/// <summary>
		/// 32-byte wrapper used for Ssid, which sits at offsets 68 to 99 in both layouts.
		/// </summary>
		internal struct StringThirtyTwoBytes
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			private byte[] data;

			internal string Data
			{
				get { return StructureFunctions.ByteArrayToString(data); }
				set { data = StructureFunctions.StringToByteArray(value, 32u, false); }
			}
		}

		/// <summary>
		/// Fields add up to 31+1+4+1+1+2+4+4 = 48 bytes, matching the declared Size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 48)]
		internal struct BroadcastRequestDefinition
		{
			internal StringThirtyOneBytes Name;
			internal byte Flags;
			internal UInt32 RxId;
			internal byte StartBit;
			internal byte BitLength;
			internal UInt16 Padding;
			internal float Scale;
			internal float Offset;
		}

		/// <summary>
		/// The fields after Name take 14 bytes (two UInt32 and three Int16), so the declared Size
		/// of 22 leaves 8 bytes for Name.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 22)]
		internal struct EcuDefinition
		{
			internal StringEightBytes Name;
			internal UInt32 TxId;
			internal UInt32 RxId;
			internal Int16 WakeupRequest;
			internal Int16 KeepAliveRequest;
			internal Int16 CloseSession;
		}

		/// <summary>
		/// Newer layout of the whole image. With Pack = 1 each offset is the running sum of the
		/// sizes above it; for example, ConfigurationData spans 512 to 15359 and Signature starts
		/// at 16378. Adding, removing or resizing a field shifts every later offset, and the total
		/// must not exceed 16384 or the size check and signature offsets stop matching.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16384)]
		public struct EepromDefinition
		{
			internal byte LocationZero;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
			internal sbyte[] EepromVersionString;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal sbyte[] EepromVersionDate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal sbyte[] EepromVersionTime;
			internal byte CanBtr0;
			internal byte CanBtr1;
			internal StringThirtyTwoBytes Ssid;
			internal StringSixtyFourBytes Phrase;
			internal UInt32 Ip;
			internal UInt32 Port;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			internal byte[] Spare1;
			internal float ClearVisionTestTime;
			internal float CentreLineTestDistance;
			internal float CentreLineTestCheck1Distance;
			internal float CentreLineTestCheck2Distance;
			internal float CentreLineTestCheck3Distance;
			internal float CentreLineTestCheck4Distance;
			internal float CentreLineTestCheck5Distance;
			internal float CentreLineTestCheck6Distance;
			internal float CentreLineTestPreStartDistance;
			internal UInt16 TestIgnition;
			internal byte OperatorNumber;
			internal byte DhcpMode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal byte[] ConfigSpareOldTestOrder;
			internal byte WifiOptChar;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
			internal byte[] TestOrder;
			/// <summary>
			/// Bytes 296 to 359, where the older layout keeps its SpeedoTestStartGate and
			/// SpeedoTestEndGate.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			internal byte[] Spare2;
			internal float MessageDisplayTime;
			internal float AlertDisplayTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			internal byte[] ModuleId;
			internal byte RfChannelNumber;
			internal byte SystemId;
			internal byte RadioRetryCount;
			internal float CentreLineTestPreEndDistance;
			internal byte AbortTests;
			internal float RepeatTestsMessageDisplayTime;
			internal float CalibrateBackDoorMessageDisplayTime;
			internal float PowerBackDoorCalibrationTimeout;
			internal float PowerBackDoorAbortCalibrationTimeout;
			/// <summary>
			/// ElevationMask plus the 28-byte Spare3 fill offsets 395 to 423, the same 29 bytes
			/// that are Spare1 in the older layout.
			/// </summary>
			internal byte ElevationMask;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
			internal byte[] Spare3;
			internal UInt32 CurrentLanguage;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
			internal byte[] Spare4;
			internal UInt32 ManualIp;
			internal UInt32 ManualGateway;
			internal UInt32 ManualNetMask;
			internal LayoutDefinition LayoutStyle;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14848)]
			internal byte[] ConfigurationData;
			/// <summary>
			/// The twelve 36-byte gates, Spare5 and the two numerical-result fields fill 15360 to
			/// 16349. That is the same 990 bytes the older layout gives to its eight 32-byte gates
			/// and its 734-byte Spare3.
			/// </summary>
			internal VirtualGateDefinition BrakeTestStartGate;
			internal VirtualGateDefinition BrakeTestEndGate;
			internal VirtualGateDefinition ClearVisionRightHandTest;
			internal VirtualGateDefinition CentrelineRightHandTest;
			internal VirtualGateDefinition SpeedoTestRightHandStartGate;
			internal VirtualGateDefinition SpeedoTestRightHandEndGate;
			internal VirtualGateDefinition BrakeTestRightHandStartGate;
			internal VirtualGateDefinition BrakeTestRightHandEndGate;
			internal VirtualGateDefinition ClearVisionTest;
			internal VirtualGateDefinition CentreLineTest;
			internal VirtualGateDefinition SpeedoTestStartGate;
			internal VirtualGateDefinition SpeedoTestEndGate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 553)]
			internal byte[] Spare5;
			internal sbyte CentreLineTestDisplayNumericalResult;
			internal float CentreLineTestDisplayNumericalResultDisplayTime;
			/// <summary>
			/// Eight 3-byte entries at 16350 to 16373, the same range in both layouts.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			internal VinEcuListDefinition[] VinEcuList;
			internal float DriveTrainSelectionMessageDisplayTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal byte[] Signature;
			/// <summary>
			/// Final two bytes of the image, 16382 and 16383.
			/// </summary>
			internal UInt16 Checksum;
		}

		/// <summary>
		/// Older layout, also 16384 bytes. It keeps four gates in the header area (at 172 and at
		/// 296) and eight 32-byte gates after ConfigurationData. From VinEcuList onward its offsets
		/// match the newer layout, which is why the signature can be read before the layout is
		/// known.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16384)]
		private struct EepromDefinitionV1
		{
			internal byte LocationZero;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
			internal sbyte[] EepromVersionString;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal sbyte[] EepromVersionDate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal sbyte[] EepromVersionTime;
			internal byte CanBtr0;
			internal byte CanBtr1;
			internal StringThirtyTwoBytes Ssid;
			internal StringSixtyFourBytes Phrase;
			internal UInt32 Ip;
			internal UInt32 Port;
			internal VirtualGateDefinitionV1 ClearVisionTest;
			internal VirtualGateDefinitionV1 CentreLineTest;
			internal float ClearVisionTestTime;
			internal float CentreLineTestDistance;
			internal float CentreLineTestCheck1Distance;
			internal float CentreLineTestCheck2Distance;
			internal float CentreLineTestCheck3Distance;
			internal float CentreLineTestCheck4Distance;
			internal float CentreLineTestCheck5Distance;
			internal float CentreLineTestCheck6Distance;
			internal float CentreLineTestPreStartDistance;
			internal UInt16 TestIgnition;
			internal byte OperatorNumber;
			internal byte DhcpMode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal byte[] ConfigSpareOldTestOrder;
			internal byte WifiOptChar;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
			internal byte[] TestOrder;
			internal VirtualGateDefinitionV1 SpeedoTestStartGate;
			internal VirtualGateDefinitionV1 SpeedoTestEndGate;
			internal float MessageDisplayTime;
			internal float AlertDisplayTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			internal byte[] ModuleId;
			internal byte RfChannelNumber;
			internal byte SystemId;
			internal byte RadioRetryCount;
			internal float CentreLineTestPreEndDistance;
			internal byte AbortTests;
			internal float RepeatTestsMessageDisplayTime;
			internal float CalibrateBackDoorMessageDisplayTime;
			internal float PowerBackDoorCalibrationTimeout;
			internal float PowerBackDoorAbortCalibrationTimeout;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 29)]
			internal byte[] Spare1;
			internal UInt32 CurrentLanguage;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
			internal byte[] Spare2;
			internal UInt32 ManualIp;
			internal UInt32 ManualGateway;
			internal UInt32 ManualNetMask;
			internal LayoutDefinition LayoutStyle;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14848)]
			internal byte[] ConfigurationData;
			internal VirtualGateDefinitionV1 BrakeTestStartGate;
			internal VirtualGateDefinitionV1 BrakeTestEndGate;
			internal VirtualGateDefinitionV1 ClearVisionRightHandTest;
			internal VirtualGateDefinitionV1 CentrelineRightHandTest;
			internal VirtualGateDefinitionV1 SpeedoTestRightHandStartGate;
			internal VirtualGateDefinitionV1 SpeedoTestRightHandEndGate;
			internal VirtualGateDefinitionV1 BrakeTestRightHandStartGate;
			internal VirtualGateDefinitionV1 BrakeTestRightHandEndGate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 734)]
			internal byte[] Spare3;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			internal VinEcuListDefinition[] VinEcuList;
			internal float DriveTrainSelectionMessageDisplayTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal byte[] Signature;
			internal UInt16 Checksum;
		}

		/// <summary>
		/// Six entries of one UInt32 and two UInt16, 8 bytes each, giving the declared 48 bytes. In
		/// both layouts it sits at 464 to 511, just before ConfigurationData.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 48)]
		internal struct LayoutDefinition
		{
			internal UInt32 EcuAddress;
			internal UInt16 EcuNumber;
			internal UInt16 EcuStructureId;
			internal UInt32 ObdAddress;
			internal UInt16 ObdNumber;
			internal UInt16 ObdStructureId;
			internal UInt32 BroadcastAddress;
			internal UInt16 BroadcastNumber;
			internal UInt16 BroadcastStructureId;
			internal UInt32 ControlAddress;
			internal UInt16 ControlNumber;
			internal UInt16 ControlStructureId;
			internal UInt32 VehicleAddress;
			internal UInt16 VehicleNumber;
			internal UInt16 VehicleStructureId;
			internal UInt32 OperatorListAddress;
			internal UInt16 OperatorListNumber;
			internal UInt16 OperateorListStructureId;
		}

		// This is required for the MapPointDefinition structure which requires 64 bit data for each of Latitude and Longitude.
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
		internal struct MapPointDefinition
		{
			/// <summary>
			/// Longitude is declared first, so it takes the first eight bytes of each point.
			/// </summary>
			internal Double LongitudeRadians;
			internal Double LatitudeRadians;
		}

		/// <summary>
		/// The fields sum to 31+1+1+7+4+1+1+1+1+4+4 = 56 bytes, matching Size. TxPayload is always
		/// marshalled as 7 bytes, whatever TxPayloadLength holds.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 56)]
		internal struct ObdRequestDefinition
		{
			internal StringThirtyOneBytes Name;
			internal byte Ecu;
			internal byte TxPayloadLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			internal byte[] TxPayload;
			internal UInt32 RequestPeriod;
			internal byte Flags;
			internal byte RxStartBit;
			internal byte RxBitLength;
			internal byte RxPayloadLength;
			internal float RxScale;
			internal float RxOffset;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 243)]
		internal struct VehicleDefinition
		{
			internal StringThirtyOneBytes Name;
			internal byte MaskType;
			/// <summary>
			/// Fixed at 24 bytes, the same value as EepromVinLength.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
			internal byte[] VinMask;
			internal float FrontTpms;
			internal float FrontTolerance;
			internal float FrontDiffTolerance;
			internal float RearTpms;
			internal float RearTolerance;
			internal float RearDiffTolerance;
			internal float BatteryVoltage;
			internal float BatteryMinimum;
			internal float BatteryMaximum;
			internal float CentrelineInitialSpeed;
			internal float CentrelineInitialSpeedTolerance;
			internal float CentrelineInitialHeading;
			internal float CentrelineRightHandInitialHeading;
			internal float CentrelineInitialHeadingTolerance;
			internal float CentrelineInitialDeviationTolerance;
			internal float CentrelineDriftPositive;
			internal float CenrelineDriftNegative;
			internal float CentrelineHeadingRateOfChangeTolerance;
			internal float CentrelineTestDistance;
			internal float CentrelineTestPreStartDistance;
			internal float CentrelineRightHandDriftPositive;
			internal float CenrelineRightHandDriftNegative;
			internal float CentrelineLateralSpeedPositive;
			internal float CentrelineLateralSpeedNegative;
			internal float CentrelineRightHandLateralSpeedPositive;
			internal float CentrelineRightHandLateralSpeedNegative;
			internal float CentrelineSteeringAngle;
			internal float CentrelineSteeringAngleTolerance;
			internal float CentreLineDriverInterferenceValue1_kmh;
			internal float CentreLineDriverInterferenceValue2_seconds;
			internal float SteeringAngle;
			internal float ClearVisionSteeringAngleSensorLimit;
			internal float ClearVisionStandardDeviationTolerance;
			internal float ClearVisionSteeringAngleSensorRateOfChangeLimit;
			internal float ClearVisionSteeringAngleSensorRateOfChangeLimitTime;
			internal float ClearVisionCVAngleRightHandDrivePositive;
			internal float ClearVisionCVAngleRightHandDriveNegative;
			internal float ClearVisionCVAngleLeftHandDrivePositive;
			internal float ClearVisionCVAngleLeftHandDriveNegative;
			internal float UpperSpeedLimit;
			internal float LowerSpeedLimit;
			internal float RequiredSpeed;
			internal float BrakeUpperSpeedLimit;
			internal float BrakeLowerSpeedLimit;
			internal float BrakeRequiredSpeed;
			internal float BrakeRequiredDistance;
			internal UInt16 TestTmpsFrontLeft;
			internal UInt16 TestTmpsFrontRight;
			internal UInt16 TestTmpsRearLeft;
			internal UInt16 TestTmpsRearRight;
			internal UInt16 TestRpm;
			internal UInt16 TestSteeringAngle;
			internal UInt16 TestBatteryVoltage;
			internal UInt16 TestVehicleSpeed;
			internal UInt16 TestIgnition;
			internal UInt16 TestHandbrake;
			internal UInt16 TestBrakePedal;
			internal UInt16 Spare;
			internal UInt16 TestHeadlightsOn;
			internal UInt16 TestHeadlightsOff;
			internal UInt16 TestTransitModeEnable;
			internal UInt16 TestTransitModeDisable;
			internal UInt16 PowerBackDoorOpenClosedState;
			internal UInt16 PowerBackDoorMonitorCalibration;
			internal UInt16 PowerBackDoorClearCalibration;
			internal UInt16 PowerBackDoorVerifyClearCalibration;
			internal byte VehicleConfiguration;
			internal byte CalculateLocalHeading;
			internal byte CentrelineTestType;
			internal byte Padding;
			internal UInt32 TestsRequiredFlags;
		}

		/// <summary>
		/// Pack = 1 keeps the UInt16 directly after the byte, giving 3 bytes per entry. Natural
		/// alignment would pad each entry to 4 and shift every later entry in VinEcuList.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 3)]
		internal struct VinEcuListDefinition
		{
			internal byte Ecu;
			internal UInt16 ObdRequest;
		}

		/// <summary>
		/// Two 16-byte points plus a 4-byte width. The width is the only difference from the older
		/// 32-byte gate, and CopyGate fills it with DefaultGateWidthMetres.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 36)]
		internal struct VirtualGateDefinition
		{
			internal MapPointDefinition Point1;
			internal MapPointDefinition Point2;
			internal float GateWidthMetres;
		}

		/// <summary>
		/// Older gate: two points and no width, 32 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
		internal struct VirtualGateDefinitionV1
		{
			internal MapPointDefinition Point1;
			internal MapPointDefinition Point2;
		}
		#endregion
	}
}
