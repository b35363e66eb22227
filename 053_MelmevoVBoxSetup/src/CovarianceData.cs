/*
 * Turns two device fields into bindable flags and writes flag changes back into them. LogChannels
 * is true only when the channel mask equals 1048575, which has the low 20 bits all set, and
 * LogRawData mirrors bit 15 (32768) of the debug bits. PropertyHasChanged takes the changed
 * property name, updates the caller's values by reference and marks the object modified.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Melmevo.FileRoutines;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
	public class CovarianceData : BasePropertyChanged
	{
		public CovarianceData(uint logChannels, ushort debugBits)
		{
			this.logChannels = (logChannels == 1048575);
			this.logRawData = ((debugBits & 32768) == 32768);
			this.IsModified = false;
		}

		public bool LogChannels
		{
			get
			{
				return this.logChannels;
			}
			set
			{
				this.logChannels = value;
				base.RaisePropertyChanged("LogChannels");
			}
		}


		public bool LogRawData
		{
			get
			{
				return this.logRawData;
			}
			set
			{
				this.logRawData = value;
				base.RaisePropertyChanged("LogRawData");
			}
		}


		internal bool IsModified { get; private set; }


		public void Create()
		{
		}

		public void PropertyHasChanged(ref uint logChannels, ref ushort debugBits, PropertyChangedEventArgs e)
		{
			string propertyName = e.PropertyName;
			if (propertyName != "LogChannels")
			{
				if (propertyName != "LogRawData")
				{
					throw new ArgumentException("Unrecognised property name in class CovarianceData - " + e.PropertyName);
				}
				ushort previousDebugBits = debugBits;
				// Only bit 15 changes: debug bits 0x0001 become 0x8001 when LogRawData is true,
				// and 0x8001 become 0x0001 when it is false.
				debugBits = (ushort)(this.LogRawData ? (previousDebugBits | 32768) : (previousDebugBits & -32769));
			}
			else
			{
				logChannels = (this.LogChannels ? 1048575U : 0U);
			}
			this.IsModified = true;
		}

		private bool logChannels;

		private bool logRawData;
	}
}
